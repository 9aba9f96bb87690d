/*
 * Mobile flow history event log with fixed id "2024"; its constructor takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistoryMobile
{
  public class SendingFailedPopupDeleteEventLog : FlowHistoryMobileEventLog
  {
    private const string SendingFailedPopupDeleteEventId = "2024";

    public SendingFailedPopupDeleteEventLog() : base("2024")
    {
    }
  }
}
