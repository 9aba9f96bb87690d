using System.Runtime.Serialization;
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    /// <summary>
    /// Provides data for the authentication completed event.
    /// </summary>
    [DataContract]
    public class AuthenticationCompletedEventArgs
    {
        /// <summary>
        /// Gets the companion device that has been authenticated.
        /// </summary>
        [DataMember]
        public CompanionDeviceInfo Device { get; set; }

        /// <summary>
        /// Gets an error code for device authentication.
        /// </summary>
        [DataMember]
        public CompanionDeviceErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Both values are stored as given. A null device is not rejected.
        /// </summary>
        public AuthenticationCompletedEventArgs(CompanionDeviceInfo device, CompanionDeviceErrorCode errorCode)
        {
            this.Device = device;
            this.ErrorCode = errorCode;
        }
    }
}
