/*
 * Exposes app-wide settings as static properties over LocalSettings, with defaults for missing
 * values and fixed network port constants. Enum settings are stored as int and announced through
 * static events after each write, while the port setters record the changed key through
 * SignalDataChanged. Events are raised with a null sender on every assignment, even when the value
 * is unchanged.
 */
using Quavilor.Storage;
using System;
using Windows.Storage;

namespace Quavilor.ValnoRia.Settings
{
    public enum ValnoRiaConnectionType { Bluetooth, WiFi, Usb, WiFiDirect }
    public enum ValnoRiaShowNotificationType { OnDashboard, SmartView }
    public enum ValnoRiaDisplayModeType { System, Dark, Light }
    public sealed class ValnoRiaSettings
    {

        #region Event
        public static event EventHandler<ValnoRiaConnectionType> ConnectionTypeChanged;
        public static event EventHandler<ValnoRiaShowNotificationType> ShowNotificationTypeChanged;
        public static event EventHandler<ValnoRiaDisplayModeType> DisplayModeTypeChanged;
        #endregion

        #region Setting Value

        /// <summary>
        /// A missing value defaults to Bluetooth; the stored int is cast back directly, so a number
        /// outside the enum's range comes back as an unnamed value.
        /// </summary>
        public static ValnoRiaConnectionType ValnoRiaConnectionType
        {
            get
            {
                return (ValnoRiaConnectionType)(LocalSettings.GetLocalSettings("ValnoRiaConnectionType") ?? (int)ValnoRiaConnectionType.Bluetooth);
            }
            set
            {
                LocalSettings.SetLocalSettings("ValnoRiaConnectionType", (int)value);
                ConnectionTypeChanged?.Invoke(null, value);
            }
        }

        
        public static ValnoRiaShowNotificationType ValnoRiaShowNotificationType
        {
            get
            {
                return (ValnoRiaShowNotificationType)(LocalSettings.GetLocalSettings("ValnoRiaShowNotificationType") ?? (int)ValnoRiaShowNotificationType.OnDashboard);
            }
            set
            {
                LocalSettings.SetLocalSettings("ValnoRiaShowNotificationType", (int)value);
                ShowNotificationTypeChanged?.Invoke(null, value);
            }
        }

        public static ValnoRiaDisplayModeType ValnoRiaDisplayModeType
        {
            get
            {
                return (ValnoRiaDisplayModeType)(
                    LocalSettings.GetLocalSettings(
                        "ValnoRiaDisplayModeType"
                    ) ??
                    (int)ValnoRiaDisplayModeType.System
                );
            }
            set {
                LocalSettings.SetLocalSettings("ValnoRiaDisplayModeType", (int)value);
                    DisplayModeTypeChanged?.Invoke(null, value);
            }
        }

        /// <summary>
        /// A null or missing value reads as an empty string; the setter writes without any change
        /// signal.
        /// </summary>
        public static string PhoneDeviceName
        {
            get
            {
                return (string)(LocalSettings.GetLocalSettings("PhoneDeviceName") ?? string.Empty);
            }
            set
            {
                LocalSettings.SetLocalSettings("PhoneDeviceName", value);
            }
        }

        /// <summary>
        /// Reads 0 when unset; the setter stores a ulong, which the getter's unboxing cast
        /// requires.
        /// </summary>
        public static ulong LocalBluetoothAddress
        {
            get { return (ulong)(LocalSettings.GetLocalSettings("LocalBluetoothAddress") ?? (ulong)0); }
            set { LocalSettings.SetLocalSettings("LocalBluetoothAddress", value); }
        }

        /// <summary>
        /// Fixed ports; the authentication and notification defaults apply whenever the matching
        /// setting is missing or 0.
        /// </summary>
        public const int NetWorkAdvertisingPortNumber = 45919;
        public const int NetWorkReceivingPortNumber = 45920;
        public const int DefaultAuthenticationPortNumber = 45921;
        public const int DefaultNotificationPortNumber = 45922;
        public const string UsbRemoteAddress = "127.0.0.1";

        /// <summary>
        /// A missing or zero stored port falls back to the default, so stored 0 returns 45921; the
        /// setter stores any value as given, so assigning 0 also restores the default on read.
        /// </summary>
        public static int AuthenticationPortNumber
        {
            get
            {
                var authPort = (int?)LocalSettings.GetLocalSettings("AuthenticationPortNumber");
                if (!authPort.HasValue || authPort == 0)
                {
                    authPort = DefaultAuthenticationPortNumber;
                }
                return authPort.Value;
            }
            set
            {
                LocalSettings.SetLocalSettings("AuthenticationPortNumber", value);
                SignalDataChanged("AuthenticationPortNumber");
            }
        }

        /// <summary>
        /// Same fallback as AuthenticationPortNumber, with 45922 as the default.
        /// </summary>
        public static int NotificationPortNumber
        {
            get
            {
                var nPort = (int?)LocalSettings.GetLocalSettings("NotificationPortNumber");
                if (!nPort.HasValue || nPort == 0)
                {
                    nPort = DefaultNotificationPortNumber;
                }
                return nPort.Value;
            }
            set
            {
                LocalSettings.SetLocalSettings("NotificationPortNumber", value);
                SignalDataChanged("NotificationPortNumber");
            }
        }

        /// <summary>
        /// Holds the name of the last key passed to SignalDataChanged, so listeners can tell which
        /// setting changed; it is empty until one is recorded.
        /// </summary>
        public static string DataChangedKey
        {
            get { return (string)(LocalSettings.GetLocalSettings("DataChangedKey") ?? string.Empty); }
            set { LocalSettings.SetLocalSettings("DataChangedKey", value); }
        }

        #endregion

        /// <summary>
        /// The key is recorded before ApplicationData.Current.SignalDataChanged raises the app's
        /// DataChanged event; in the opposite order, handlers could read the previous key.
        /// </summary>
        public static void SignalDataChanged(string keyName)
        {
            ValnoRiaSettings.DataChangedKey = keyName;
            ApplicationData.Current.SignalDataChanged();
        }
    }
}
