/*
 * Holds a single settable MAC string for a companion device result.
 */
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class AuthenticatedCompanionDeviceInfoResult
    {
        public string Mac { get; set; }
    }
}
