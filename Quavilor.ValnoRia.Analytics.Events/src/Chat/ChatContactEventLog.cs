/*
 * Chat event log with id "9025", built on ChatContentsEventLog rather than ChatBasicEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Chat
{
  public class ChatContactEventLog : ChatContentsEventLog
  {
    private const string ChatContactEventId = "9025";

    public ChatContactEventLog() : base("9025")
    {
    }
  }
}
