// Stand-in for a storage file: a file of the file system, by its path, opened as a FileStream.
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1,
    }

    public enum NameCollisionOption
    {
        ReplaceExisting = 1,
    }

    public enum StorageDeleteOption
    {
        PermanentDelete = 1,
    }

    public sealed class StorageFile : IStorageItem
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // A missing file fails the operation with FileNotFoundException.
        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }

                return new StorageFile(path);
            }));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            var access = accessMode == FileAccessMode.Read ? FileAccess.Read : FileAccess.ReadWrite;
            return AsyncInfo.Run(token => Task.Run<IRandomAccessStream>(() => new RandomAccessStream(new FileStream(Path, FileMode.Open, access))));
        }

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                var path = global::System.IO.Path.Combine(destinationFolder.Path, desiredNewName);
                File.Copy(Path, path, option == NameCollisionOption.ReplaceExisting);
                return new StorageFile(path);
            }));
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return AsyncInfo.Run(token => Task.Run(() => new BasicProperties(File.GetLastWriteTime(Path))));
        }

        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            // The option is ignored and the file is always deleted outright, where the platform's
            // default option would move it to the Recycle Bin.
            return AsyncInfo.Run(token => Task.Run(() => File.Delete(Path)));
        }
    }
}
