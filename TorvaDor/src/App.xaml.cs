using System.Windows;

namespace TorvaDor
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리입니다.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Does nothing itself; the base Application constructor still runs first.
        /// </summary>
        public App()
        {
        }
    }
}
