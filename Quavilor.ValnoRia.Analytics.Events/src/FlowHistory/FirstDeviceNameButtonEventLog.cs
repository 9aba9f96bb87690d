/*
 * Passes event id "9008" and the caller's status unchanged to DeviceNameButtonEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class FirstDeviceNameButtonEventLog : DeviceNameButtonEventLog
  {
    private const string FirstDeviceNameButtonEventId = "9008";

    public FirstDeviceNameButtonEventLog(int status) : base("9008", status)
    {
    }
  }
}
