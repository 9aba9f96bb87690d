/*
 * Builds a mirroring control message carrying the command type, a local host name chosen by
 * connection type, the main port, the PC version and an IV string. Static helpers gather all of
 * these during construction, so the settings are read once, when the command is created.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendMirroringControlCommand : SendFlowCommand
    {
        public SendMirroringControlCommand(MirroringCommandType mirroringCommand, int mainPortNum, string ivString)
            : base(ToSendMirroringControlMessage(mirroringCommand, mainPortNum, ivString), "")
        {
        }

        /// <summary>
        /// The command type is the enum member's name in upper case, so a member named Start would
        /// be sent as "START".
        /// </summary>
        private static FlowMessage ToSendMirroringControlMessage(MirroringCommandType mirroringCommand, int mainPortNum, string ivString)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvMirroringControlCommand.ToString(),
                Body = GetMirroringFlowMessageBody(mirroringCommand.ToString().ToUpper(), GetLocalHostName(), mainPortNum, ivString)
            };
        }

        private static FlowMessageBody GetMirroringFlowMessageBody(string cmdType, string hostName, int mainPortNum, string ivString)
        {
            // MirroringInfo holds whatever SetIvString returns after applying the IV string to the
            // new contract.
            return new FlowMessageBody
            {
                MirroringInfo = (new MirroringInfoDataContract
                {
                    CmdType = cmdType,
                    HostName = hostName,
                    MainPortNum = mainPortNum,
                    Version = SmartViewVersion.Create().GetPCVersion(),
                }).SetIvString(ivString)
            };
        }

        /// <summary>
        /// Bluetooth uses the Wi-Fi Direct connector's local host name, WiFi uses the authenticated
        /// device's local address and USB uses the loopback address. Any other connection type
        /// yields an empty string.
        /// </summary>
        private static string GetLocalHostName()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.Bluetooth)
                return GetBluetoothLocalHostName();
            else if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFi)
                return GetWiFiLocalHostName();
            else if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.Usb)
                return GetUsbLocalHostName();
            return string.Empty;
        }

        private static string GetBluetoothLocalHostName()
        {
            string hostName = WiFiDirectConnector.Instance.LocalHostName;
            LogManager.Instance.Write("Sending my local host name because it's bluetooth = " + hostName);
            return hostName;
        }

        private static string GetWiFiLocalHostName()
        {
            // With no authenticated device the host name is empty and nothing is logged.
            if (AuthenticationLocalSettings.AuthenticatedDevice == null)
                return string.Empty;

            string hostName = AuthenticationLocalSettings.AuthenticatedDevice.LocalAddress;
            LogManager.Instance.Write("Sending my local host name because it's authenticated = " + hostName);
            return hostName;
        }

        private static string GetUsbLocalHostName()
        {
            // A fixed IPv4 loopback address, independent of any settings.
            string hostName = "127.0.0.1";
            LogManager.Instance.Write("Sending my local host name because it's usb = " + hostName);
            return hostName;
        }
    }
}
