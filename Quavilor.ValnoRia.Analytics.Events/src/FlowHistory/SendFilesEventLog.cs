/*
 * Flow history event log with fixed id "9003"; its constructor takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class SendFilesEventLog : FlowHistoryEventLog
  {
    private const string SendFilesEventId = "9003";

    public SendFilesEventLog() : base("9003")
    {
    }
  }
}
