/*
 * Event 9048 recorded under the settings-detail screen SF_PC_110 rather than the main settings
 * screen, with no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ChangeDownloadFolderWindowsPickerResultEventLog : SettingsDetailEventLog
    {
        private const string ChangeDownloadFolderWindowsPickerResultEventId = "9048";

        public ChangeDownloadFolderWindowsPickerResultEventLog() : base(ChangeDownloadFolderWindowsPickerResultEventId)
        {
        }
    }
}
