/*
 * Builds RecvClipdataSyncCommand flow messages whose body carries a ClipboardSyncDataContract. The
 * constructor overload chooses the payload: a sync on/off flag, clipboard data of a given type, or
 * that data plus a file list. Each payload is built by static helpers that run inside the
 * base-constructor call, so they cannot touch instance state. The two typed overloads share one
 * path, and GetClipboardSyncDataContract decides between the contract's two- and three-argument
 * constructors.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Data;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendClipdataSyncCommand : SendFlowCommand
    {
        public SendClipdataSyncCommand(bool isSync) : base(ToClipdataSyncMessage(isSync))
        {

        }

        /// <summary>
        /// Leaves fileList at its null default, so the contract is built without a file list.
        /// </summary>
        public SendClipdataSyncCommand(ClipboardType type, string clipData) : base(ToClipdataSyncMessage(type, clipData))
        {
        }

        public SendClipdataSyncCommand(ClipboardType type, string clipData, List<FileDataContract> fileList) : base(ToClipdataSyncMessage(type, clipData, fileList))
        {
        }

        private static FlowMessage ToClipdataSyncMessage(bool isSync)
        {
            LogManager.Instance.Write("(+)", "ToClipdataSyncMessage");
            return new FlowMessage()
            {
                Cmd = FlowCommandType.RecvClipdataSyncCommand.ToString(),
                Body = GetClipdataSyncFlowMessageBody(isSync),
            };
        }

        private static FlowMessage ToClipdataSyncMessage(ClipboardType type, string clipData, List<FileDataContract> fileList = null)
        {
            LogManager.Instance.Write("(+)", "ToClipdataSyncMessage");
            return new FlowMessage()
            {
                Cmd = FlowCommandType.RecvClipdataSyncCommand.ToString(),
                Body = GetClipdataSyncFlowMessageBody(type, clipData, fileList),
            };
        }

        private static FlowMessageBody GetClipdataSyncFlowMessageBody(bool isSync)
        {
            return new FlowMessageBody()
            {
                Clipboard = new ClipboardSyncDataContract(isSync)
            };
        }

        private static FlowMessageBody GetClipdataSyncFlowMessageBody(ClipboardType type, string clipData, List<FileDataContract> fileList = null)
        {
            return new FlowMessageBody()
            {
                Clipboard = GetClipboardSyncDataContract(type, clipData, fileList),
            };
        }

        /// <summary>
        /// Only a null fileList selects the two-argument constructor. An empty list still takes the
        /// three-argument one. The enum is passed as its int value, so ClipboardType values must
        /// match what the receiver expects.
        /// </summary>
        private static ClipboardSyncDataContract GetClipboardSyncDataContract(ClipboardType type, string clipData, List<FileDataContract> fileList)
        {
            if (fileList == null)
            {
                return new ClipboardSyncDataContract((int)type, clipData);
            }
            else
            {
                return new ClipboardSyncDataContract((int)type, clipData, fileList);
            }
        }
    }
}
