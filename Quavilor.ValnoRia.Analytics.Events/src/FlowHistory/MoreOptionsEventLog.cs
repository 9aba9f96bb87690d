/*
 * Flow history event log with fixed id "9001"; its constructor takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class MoreOptionsEventLog : FlowHistoryEventLog
  {
    private const string MoreOptionsEventId = "9001";

    public MoreOptionsEventLog() : base("9001")
    {
    }
  }
}
