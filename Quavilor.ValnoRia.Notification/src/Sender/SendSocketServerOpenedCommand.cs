/*
 * Tells the peer that a local socket server has opened. The format depends on the target device's
 * notification version. Version 10 or higher gets a structured SocketServerInfo with address, port
 * and a type string, while older targets get a single Result string. Both paths log the value they
 * produce.
 */
using Quavilor.ValnoRia.Version;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendSocketServerOpenedCommand : SendFlowCommand
    {
        private static readonly string SocketServerInfoType_FileShare = "FILE_SHARE";

        private static readonly string SocketServerInfoType_ConnectionCheckForFileShare = "FILE_SHARE_CONNECTION_CHECK";

        private static readonly string SocketServerInfoType_Clipboard = "CLIPBOARD";

        private static readonly string SocketServerOpenedResult_Clipboard_Prefix = "clipboard";

        public SendSocketServerOpenedCommand(SocketServerType type, string address, int port)
            : base(ToSendSocketServerOpenedMessage(type, address, port), "")
        {
        }

        private static FlowMessage ToSendSocketServerOpenedMessage(SocketServerType type, string address, int port)
        {
            var message = new FlowMessage
            {
                Cmd = FlowCommandType.RecvSocketServerOpenedCommand.ToString(),
                Body = new FlowMessageBody()
            };

            // The format is chosen when the command is built; the older Result form carries no
            // port.
            if (VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(10d))
            {
                message.Body.SocketServerInfo = GetSocketServerOpenedInfo(type, address, port);
                return message;
            }

            message.Result = GetSocketServerOpenedResult(type, address);
            return message;
        }

        private static SocketServerInfoDataContract GetSocketServerOpenedInfo(SocketServerType type, string address, int port)
        {
            var info = new SocketServerInfoDataContract
            {
                Address = address,
                Port = port
            };

            // A type not listed here leaves info.Type unset.
            switch (type)
            {
                case SocketServerType.FileShare:
                    info.Type = SocketServerInfoType_FileShare;
                    break;
                case SocketServerType.FileShareConnectionCheck:
                    info.Type = SocketServerInfoType_ConnectionCheckForFileShare;
                    break;
                case SocketServerType.Clipboard:
                    info.Type = SocketServerInfoType_Clipboard;
                    break;
            }

            LogManager.Instance.Write(info.Type);
            return info;
        }

        /// <summary>
        /// FileShare sends the bare address and the connection check sends an empty string.
        /// Clipboard prefixes the address, so "host" becomes "clipboard;host". Any other type also
        /// yields an empty string.
        /// </summary>
        private static string GetSocketServerOpenedResult(SocketServerType type, string address)
        {
            string result = string.Empty;
            switch (type)
            {
                case SocketServerType.FileShare:
                    result = address;
                    break;
                case SocketServerType.FileShareConnectionCheck:
                    result = "";
                    break;
                case SocketServerType.Clipboard:
                    result = SocketServerOpenedResult_Clipboard_Prefix + ";" + address;
                    break;
            }

            LogManager.Instance.Write(result);
            return result;
        }
    }
}
