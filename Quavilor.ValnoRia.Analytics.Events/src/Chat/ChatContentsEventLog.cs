/*
 * Abstract base for chat event logs that share "SF_PC_106" as the fixed second base argument.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Chat
{
  public abstract class ChatContentsEventLog : ValnoRiaEventLog
  {
    private const string ChatContentsEventScreenId = "SF_PC_106";

    protected ChatContentsEventLog(string eventId) : base(eventId, "SF_PC_106")
    {
    }
  }
}
