// Stand-in for the app package: the package is installed in the folder the program runs from.
using System;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public StorageFolder InstalledLocation => new StorageFolder(AppDomain.CurrentDomain.BaseDirectory);
    }
}
