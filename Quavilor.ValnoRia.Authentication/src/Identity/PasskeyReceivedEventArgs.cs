/*
 * Carries a received passkey string with its device and error code; all three are set once in the
 * constructor and read-only afterwards.
 */
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    public class PasskeyReceivedEventArgs
    {
        public string Passkey { get; private set; }
        public CompanionDeviceInfo Device { get; private set; }
        public CompanionDeviceErrorCode ErrorCode { get; private set; }

        public PasskeyReceivedEventArgs(string passkey, CompanionDeviceInfo device, CompanionDeviceErrorCode errorCode)
        {
            this.Passkey = passkey;
            this.Device = device;
            this.ErrorCode = errorCode;
        }
    }
}
