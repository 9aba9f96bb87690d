// Stand-in for the presentation program's interop types (a host program reached through COM): the
// members Quavilor.Microsoft.Office's PowerPointShaper calls, declarations only. No object of these types exists here, as
// attaching to the running program fails before any is obtained.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Application
    {
        DocumentWindows Windows { get; }
    }

    public interface DocumentWindows : IEnumerable
    {
    }

    public interface DocumentWindow
    {
        string Caption { get; }
        View View { get; }
        Presentation Presentation { get; }
    }

    public interface View
    {
        object Slide { get; }
    }

    public interface Presentation
    {
        PageSetup PageSetup { get; }
    }

    public interface PageSetup
    {
        float SlideWidth { get; }
        float SlideHeight { get; }
    }

    public interface Slide
    {
        Shapes Shapes { get; }
    }

    public interface Shapes
    {
        int Count { get; }
        Shape this[int index] { get; }
        void AddOLEObject(float left, float top, float width, float height, string className,
            string fileName, MsoTriState displayAsIcon, string iconFileName);
        void AddPicture(string fileName, MsoTriState linkToFile, MsoTriState saveWithDocument,
            float left, float top, float width, float height);
        void AddMediaObject2(string fileName);
    }

    public interface Shape
    {
        MsoShapeType Type { get; }
        OLEFormat OLEFormat { get; }
        void Delete();
    }

    public interface OLEFormat
    {
        string ProgID { get; }
    }
}
