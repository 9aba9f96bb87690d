/*
 * Event log with id "9016" that uses the extension base instead of FlowHistoryEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class OpenMissingFileEventLog : FlowHistoryExtensionEventLog
  {
    private const string OpenMissingFileEventId = "9016";

    public OpenMissingFileEventLog() : base("9016")
    {
    }
  }
}
