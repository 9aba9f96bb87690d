/*
 * Flow history event log with fixed id "9046" and no extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class IncomingFilesEventLog : FlowHistoryEventLog
  {
    private const string IncomingFilesEventId = "9046";

    public IncomingFilesEventLog() : base("9046")
    {
    }
  }
}
