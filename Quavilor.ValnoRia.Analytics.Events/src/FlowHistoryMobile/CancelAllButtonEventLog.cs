/*
 * Mobile flow history event log with id "2026"; it sets no custom dimension of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistoryMobile
{
  public class CancelAllButtonEventLog : FlowHistoryMobileEventLog
  {
    private const string CancelAllButtonEventId = "2026";

    public CancelAllButtonEventLog() : base("2026")
    {
    }
  }
}
