namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Zero maps to Others, which is marked as an error, so a value that was never set reads as
    /// Others.
    /// </summary>
    public enum UnlockType
    {
        /// <summary>
        /// Error
        /// </summary>
        Others = 0,

        /// <summary>
        /// Gear Introduced
        /// </summary>
        Gear = 1,

        /// <summary>
        /// Fingerprint, Iris
        /// </summary>
        Biometrics = 2,
    }
}
