/*
 * Chat event log with id "9026", sharing ChatContentsEventLog with the contact event.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Chat
{
  public class ChatVideoEventLog : ChatContentsEventLog
  {
    private const string ChatVideoEventId = "9026";

    public ChatVideoEventLog() : base("9026")
    {
    }
  }
}
