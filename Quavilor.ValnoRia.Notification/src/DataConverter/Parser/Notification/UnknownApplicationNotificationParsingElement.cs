/*
 * Runs as a pipeline stage that supplies a display name for one specific package when the phone
 * sent no application name or the literal "none".
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class UnknownApplicationNotificationParsingElement : NotificationParsingElement
    {
        const string KnoxPortalPackageName = "com.sds.mms.ui";
        const string KnoxPortalApplicationName = "Knox Portal";

        public UnknownApplicationNotificationParsingElement(NotificationDataContract source) :
            base(source)
        { }

        public override NotificationData Parse()
        {
            if (data == null)
            {
                return null;
            }

            // For every other package, AppDisplayName keeps the value copied from the source by
            // the common stage, even when that value is empty or "none".
            if (IsEmptyApplicationName())
            {
                if (source.PackageName == KnoxPortalPackageName)
                {
                    data.AppDisplayName = KnoxPortalApplicationName;
                }
                
            }

            return data;
        }

        private bool IsEmptyApplicationName() =>
            string.IsNullOrEmpty(source.ApplicationName) || source.ApplicationName == "none";
    }
}
