/*
 * Manage-devices event 9054 under screen SF_PC_111 that records a deregistration outcome: the
 * constructor accepts only Cancel (0) or Delete (1), throws ArgumentOutOfRangeException otherwise,
 * and stores the code as text, so Delete yields ("Manage Devices Deregister Result", "1") and
 * nothing is stored for a rejected value.
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ManageDevicesDeregisterResultEventLog : SettingsManageDevicesEventLog
    {
        public const string ManageDevicesDeregisterResultKey = "Manage Devices Deregister Result";
        public const int Cancel = 0;
        public const int Delete = 1;

        private const string ManageDevicesDeregisterResultEventId = "9054";
        private const string ExceptionMessage = "The result value must be 0 or 1.";

        public ManageDevicesDeregisterResultEventLog(int result) : base(ManageDevicesDeregisterResultEventId)
        {
            if (OutOfRange(result))
            {
                throw new ArgumentOutOfRangeException(result.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(ManageDevicesDeregisterResultKey, result.ToString()));
        }

        private bool OutOfRange(int status)
        {
            return (status != Cancel && status != Delete);
        }
    }
}
