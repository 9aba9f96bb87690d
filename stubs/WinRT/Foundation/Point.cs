// Stand-in for Windows.Foundation.Point: a point with X and Y coordinates.
namespace Windows.Foundation
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
