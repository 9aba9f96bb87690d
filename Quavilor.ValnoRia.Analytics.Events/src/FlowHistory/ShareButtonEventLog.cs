/*
 * Flow history event log with fixed id "9005"; its constructor takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class ShareButtonEventLog : FlowHistoryEventLog
  {
    private const string ShareButtonEventId = "9005";

    public ShareButtonEventLog() : base("9005")
    {
    }
  }
}
