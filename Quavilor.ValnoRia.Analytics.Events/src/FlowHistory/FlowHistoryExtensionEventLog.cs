/*
 * Abstract base for flow history extension event logs that fixes "SF_PC_102" as the second base
 * argument.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public abstract class FlowHistoryExtensionEventLog : ValnoRiaEventLog
  {
    private const string FlowHistoryExtensionEventScreenId = "SF_PC_102";

    protected FlowHistoryExtensionEventLog(string eventId) : base(eventId, "SF_PC_102")
    {
    }
  }
}
