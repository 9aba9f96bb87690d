/*
 * Abstract base for chat event logs that fixes "SF_PC_105" as the second base argument.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Chat
{
  public abstract class ChatBasicEventLog : ValnoRiaEventLog
  {
    private const string ChatBasicEventScreenId = "SF_PC_105";

    protected ChatBasicEventLog(string eventId) : base(eventId, "SF_PC_105")
    {
    }
  }
}
