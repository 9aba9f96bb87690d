// Stand-in for a storage folder: a folder of the file system, by its path.
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // ReplaceExisting: an existing file of that name is replaced by an empty one.
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(Path, desiredName);
                File.Create(path).Dispose();
                return new StorageFile(path);
            }));
        }

        // A missing folder fails the operation with FileNotFoundException.
        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(Path, name);
                if (!Directory.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }

                return new StorageFolder(path);
            }));
        }

        // A missing file fails the operation with FileNotFoundException.
        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(Path, name);
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }

                return new StorageFile(path);
            }));
        }
    }
}
