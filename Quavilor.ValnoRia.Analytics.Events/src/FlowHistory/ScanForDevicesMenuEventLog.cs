/*
 * Flow history event log with fixed id "9006"; it sets no custom dimension of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class ScanForDevicesMenuEventLog : FlowHistoryEventLog
  {
    private const string ScanForDevicesMenuEventId = "9006";

    public ScanForDevicesMenuEventLog() : base("9006")
    {
    }
  }
}
