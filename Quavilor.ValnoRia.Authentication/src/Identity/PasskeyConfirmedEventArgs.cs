/*
 * Carries the device and the error code reported when a passkey is confirmed, set once in the
 * constructor and read-only afterwards.
 */
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    public class PasskeyConfirmedEventArgs
    {
        public CompanionDeviceInfo Device { get; private set; }
        public CompanionDeviceErrorCode ErrorCode { get; private set; }

        public PasskeyConfirmedEventArgs(CompanionDeviceInfo device, CompanionDeviceErrorCode errorCode)
        {
            this.Device = device;
            this.ErrorCode = errorCode;
        }
    }
}
