/*
 * Passes event id "9009" and the status unchanged to DeviceNameButtonEventLog, like the
 * first-device variant.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class SecondDeviceNameButtonEventLog : DeviceNameButtonEventLog
  {
    private const string SecondDeviceNameButtonEventId = "9009";

    public SecondDeviceNameButtonEventLog(int status) : base("9009", status)
    {
    }
  }
}
