/*
 * Exposes a test retry count kept in app local settings under the key "WiFiDirectRetryCount". It
 * reads 0 when nothing has been stored.
 */
using Quavilor.Storage;

namespace Quavilor.ValnoRia.Notification.Test
{
    public class ValnoRiaTestLocalSettings
    { 
        public static int WiFiDirectRetryCount
        {
            get
            {
                if (LocalSettings.GetLocalSettings(nameof(WiFiDirectRetryCount)) != null)
                {
                    // This is an unboxing cast, so it throws if the stored value is not a boxed
                    // int.
                    return (int)LocalSettings.GetLocalSettings(nameof(WiFiDirectRetryCount));
                }

                return 0;
            }

            set
            {
                LocalSettings.SetLocalSettings(nameof(WiFiDirectRetryCount), value);
            }
        }
    }
}
