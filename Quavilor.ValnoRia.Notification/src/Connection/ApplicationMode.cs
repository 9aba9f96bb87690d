namespace Quavilor.ValnoRia.Notification.Connection
{
    /// <summary>
    /// The UDP advertising interval, in seconds, of the program that searches for the phone.
    /// </summary>
    public static class ApplicationMode
    {
        public const int Service = 2;
    }
}
