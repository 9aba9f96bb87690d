/*
 * Chat event log with id "9023", also built on ChatBasicEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Chat
{
  public class ChatTextEventLog : ChatBasicEventLog
  {
    private const string ChatTextEventId = "9023";

    public ChatTextEventLog() : base("9023")
    {
    }
  }
}
