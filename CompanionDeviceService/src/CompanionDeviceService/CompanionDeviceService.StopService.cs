/*
 * Logs entry, then unsubscribes the service's handlers for session switches, session ending and
 * application data changes, so those events no longer reach it.
 */
using Microsoft.Win32;
using Quavilor.Foundation.Diagnostics;
using Windows.Storage;

namespace CompanionDeviceService
{
    public partial class CompanionDeviceService
    {
        public void StopService()
        {
            LogManager.Instance.Write("(+)");

            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
            ApplicationData.Current.DataChanged -= Current_DataChanged;
        }
    }
}
