/*
 * Mobile flow history event log with fixed id "2023"; its constructor takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistoryMobile
{
  public class SendingFailedPopupResendEventLog : FlowHistoryMobileEventLog
  {
    private const string SendingFailedPopupResendEventId = "2023";

    public SendingFailedPopupResendEventLog() : base("2023")
    {
    }
  }
}
