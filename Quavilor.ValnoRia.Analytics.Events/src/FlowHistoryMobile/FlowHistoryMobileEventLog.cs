/*
 * Abstract base for mobile flow history event logs that fixes "SF_PC_003" as the second base
 * argument.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistoryMobile
{
  public abstract class FlowHistoryMobileEventLog : ValnoRiaEventLog
  {
    private const string FlowHistoryMobileEventScreenId = "SF_PC_003";

    protected FlowHistoryMobileEventLog(string eventId) : base(eventId, "SF_PC_003")
    {
    }
  }
}
