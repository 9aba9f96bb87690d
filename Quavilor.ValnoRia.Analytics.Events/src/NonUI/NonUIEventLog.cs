/*
 * Base for non-UI events under screen SF_PC_016, with two optional fluent builders that validate
 * connection codes and attach them as a custom dimension. AddConnectionType stores the numeric
 * type, while AddConnectionTypeAndMethod turns a type and a method into one label such as
 * "TabToPC_WiFi". Both return this so they can be chained after construction, and both throw
 * ArgumentOutOfRangeException before touching the event when a code is invalid.
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public abstract class NonUIEventLog : ValnoRiaEventLog
    {
        public const string ConnectionTypeKey = "Connection Type";
        public const int PhoneToTablet = 0;
        public const int PhoneToPC = 1;
        public const int TabletToPC = 2;

        public const string ConnectionTypeAndMethodKey = "Connection Type and Method";
        public const int Bluetooth = 0;
        public const int WiFi = 1;
        public const int Usb = 2;

        public const string PhoneToPCViaBluetooth = "PhoneToPC_BT";
        public const string PhoneToPCViaWiFi = "PhoneToPC_WiFi";
        public const string PhoneToPCViaUSB = "PhoneToPC_USB";
        public const string TabletToPCViaBluetooth = "TabToPC_BT";
        public const string TabletToPCViaWiFi = "TabToPC_WiFi";
        public const string TabletToPCViaUSB = "TabToPC_USB";

        protected const string ConnectionTypeExceptionMessage = "The connection type value must be 1 or 2 on PC.";
        protected const string ConnectionMethodExceptionMessage = "The connection method value must be 0, 1 or 2 on PC.";

        private const string NonUIEventId = "SF_PC_016";

        protected NonUIEventLog(string eventId) : base(eventId, NonUIEventId)
        {
        }

        public NonUIEventLog AddConnectionType(int connectionType)
        {
            if (ConnectionTypeOutOfRange(connectionType))
            {
                throw new ArgumentOutOfRangeException(connectionType.ToString(), ConnectionTypeExceptionMessage);
            }

            // The code is stored as decimal text, so PhoneToPC becomes "1".
            base.SetCustomDimension(new CustomDimension().AddEntry(ConnectionTypeKey, connectionType.ToString()));

            return this;
        }

        public NonUIEventLog AddConnectionTypeAndMethod(int type, int method)
        {
            // Type is checked before method, so when both are invalid the exception reports the
            // type.
            if (ConnectionTypeOutOfRange(type))
            {
                throw new ArgumentOutOfRangeException(type.ToString(), ConnectionTypeExceptionMessage);
            }

            if (ConnectionMethodOutOfRange(method))
            {
                throw new ArgumentOutOfRangeException(method.ToString(), ConnectionMethodExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(ConnectionTypeAndMethodKey, GetConnectionTypeAndMethodString(type, method)));

            return this;
        }

        /// <summary>
        /// Only PhoneToPC (1) and TabletToPC (2) pass; PhoneToTablet (0) is defined but rejected,
        /// in line with the PC-only exception message.
        /// </summary>
        protected bool ConnectionTypeOutOfRange(int connectionType)
        {
            return (connectionType != TabletToPC && connectionType != PhoneToPC);
        }

        protected bool ConnectionMethodOutOfRange(int method)
        {
            return (method != Bluetooth && method != WiFi && method != Usb);
        }

        /// <summary>
        /// Picks a label by type, then method: type 2 with method 1 gives "TabToPC_WiFi", type 1
        /// with method 2 gives "PhoneToPC_USB". Any type other than TabletToPC falls to the phone
        /// labels and any method other than Bluetooth or WiFi falls to USB, so both codes must be
        /// validated first, as AddConnectionTypeAndMethod does.
        /// </summary>
        protected string GetConnectionTypeAndMethodString(int type, int method)
        {
            if (type == TabletToPC)
            {
                if (method == Bluetooth)
                {
                    return TabletToPCViaBluetooth;
                }
                else if (method == WiFi)
                {
                    return TabletToPCViaWiFi;
                }

                return TabletToPCViaUSB;
            }

            if (method == Bluetooth)
            {
                return PhoneToPCViaBluetooth;
            }
            else if (method == WiFi)
            {
                return PhoneToPCViaWiFi;
            }

            return PhoneToPCViaUSB;
        }
    }
}
