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
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    public sealed class StorageFolder : IStorageItem
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // An existing file of that name fails the operation with IOException.
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName)
        {
            return CreateFileAsync(desiredName, CreationCollisionOption.FailIfExists);
        }

        // ReplaceExisting: an existing file of that name is replaced by an empty one.
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(Path, desiredName);
                new FileStream(path, options == CreationCollisionOption.FailIfExists ? FileMode.CreateNew : FileMode.Create).Dispose();
                return new StorageFile(path);
            }));
        }

        // OpenIfExists: an existing folder of that name is returned as it is.
        public IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(Path, desiredName);
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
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
