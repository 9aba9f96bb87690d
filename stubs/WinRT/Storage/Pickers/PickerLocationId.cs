// Stand-in for Windows.Storage.Pickers: the parts only import the namespace, which this declares.
namespace Windows.Storage.Pickers
{
    public enum PickerLocationId
    {
        Downloads = 3,
    }
}
