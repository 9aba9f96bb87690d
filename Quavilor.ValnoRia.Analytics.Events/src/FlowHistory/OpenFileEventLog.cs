/*
 * Flow history event log with fixed id "9002".
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class OpenFileEventLog : FlowHistoryEventLog
  {
    private const string OpenFileEventId = "9002";

    public OpenFileEventLog() : base("9002")
    {
    }
  }
}
