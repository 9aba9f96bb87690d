// Stand-in for Windows.Storage.StorageLibrary: a library's save folder is the folder of that name
// (Pictures) in the app data folder, made when first asked for.
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    public enum KnownLibraryId
    {
        Pictures = 1,
    }

    public sealed class StorageLibrary
    {
        private StorageLibrary(StorageFolder saveFolder)
        {
            SaveFolder = saveFolder;
        }

        public StorageFolder SaveFolder { get; }

        public static IAsyncOperation<StorageLibrary> GetLibraryAsync(KnownLibraryId libraryId)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(AppDataFolder.Get(), libraryId.ToString());
                Directory.CreateDirectory(path);
                return new StorageLibrary(new StorageFolder(path));
            }));
        }
    }
}
