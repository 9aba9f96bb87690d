/*
 * Chat event log with id "9024", built on ChatBasicEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Chat
{
  public class ChatImageEventLog : ChatBasicEventLog
  {
    private const string ChatImageEventId = "9024";

    public ChatImageEventLog() : base("9024")
    {
    }
  }
}
