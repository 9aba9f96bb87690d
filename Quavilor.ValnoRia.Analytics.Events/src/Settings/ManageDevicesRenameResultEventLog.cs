/*
 * Manage-devices event 9053 under screen SF_PC_111 that records a rename outcome: the constructor
 * accepts only Cancel (0) or Rename (1), throws ArgumentOutOfRangeException otherwise, and stores
 * the code as text, so Rename yields ("Manage Devices Rename Result", "1") and nothing is stored
 * for a rejected value.
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ManageDevicesRenameResultEventLog : SettingsManageDevicesEventLog
    {
        public const string ManageDevicesRenameResultKey = "Manage Devices Rename Result";
        public const int Cancel = 0;
        public const int Rename = 1;

        private const string ManageDevicesRenameResultEventId = "9053";
        private const string ExceptionMessage = "The result value must be 0 or 1.";

        public ManageDevicesRenameResultEventLog(int result) : base(ManageDevicesRenameResultEventId)
        {
            if (OutOfRange(result))
            {
                throw new ArgumentOutOfRangeException(result.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(ManageDevicesRenameResultKey, result.ToString()));
        }

        private bool OutOfRange(int status)
        {
            return (status != Cancel && status != Rename);
        }
    }
}
