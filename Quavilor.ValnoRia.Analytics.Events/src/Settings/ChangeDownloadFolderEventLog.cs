/*
 * Settings-screen event with fixed id 9031 under SF_PC_108, taking no arguments and carrying no
 * data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ChangeDownloadFolderEventLog : SettingsEventLog
    {
        private const string ChangeDownloadFolderEventId = "9031";

        public ChangeDownloadFolderEventLog() : base(ChangeDownloadFolderEventId)
        {
        }
    }
}
