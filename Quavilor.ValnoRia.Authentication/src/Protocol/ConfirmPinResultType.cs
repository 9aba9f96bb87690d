/*
 * Lists PIN confirmation results as unsigned 32-bit codes: zero means success, and each error code
 * sets the top bit with a small index from one to four in the low bits.
 */
namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Confirm Pin Result type
    /// </summary>
    public enum ConfirmPinResultType : uint
    {
        /// <summary>
        /// Success
        /// </summary>
        OK = 0x00000000,
        CDF_CONFIRM_PIN_ERRORCODE_UNKNOWN = 0x80000001,
        CDF_CONFIRM_PIN_ERRORCODE_USERCANCELED = 0x80000002,
        CDF_CONFIRM_PIN_ERRORCODE_TIMEOUT = 0x80000003,
        CDF_CONFIRM_PIN_ERRORCODE_CHALLENGE_FAILED = 0x80000004
    }
}
