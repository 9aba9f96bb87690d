/*
 * Abstract base for flow history event logs that fixes "SF_PC_100" as the second base argument.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public abstract class FlowHistoryEventLog : ValnoRiaEventLog
  {
    private const string FlowHistoryEventScreenId = "SF_PC_100";

    protected FlowHistoryEventLog(string eventId) : base(eventId, "SF_PC_100")
    {
    }
  }
}
