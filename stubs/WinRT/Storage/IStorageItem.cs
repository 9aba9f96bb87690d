// Stand-in for Windows.Storage.IStorageItem: a file or a folder of the file system, by its path.
namespace Windows.Storage
{
    public interface IStorageItem
    {
        string Path { get; }
    }
}
