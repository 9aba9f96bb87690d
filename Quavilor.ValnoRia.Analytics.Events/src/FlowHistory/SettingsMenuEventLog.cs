/*
 * Flow history event log with fixed id "9007"; its constructor takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
  public class SettingsMenuEventLog : FlowHistoryEventLog
  {
    private const string SettingsMenuEventId = "9007";

    public SettingsMenuEventLog() : base("9007")
    {
    }
  }
}
