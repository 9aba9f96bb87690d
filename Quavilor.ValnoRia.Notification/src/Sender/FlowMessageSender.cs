/*
 * Packs a flow command into an encrypted, length-prefixed binary frame and sends it over the
 * session connection. Send awaits Command.Ready, then has ToBuffer write the frame into a memory
 * stream and passes the stream's bytes to SendPacketAsync. Any exception from building or sending
 * the frame is logged and swallowed. Command.Finish is then awaited either way. ToBuffer encrypts
 * the UTF-8 JSON and writes each header integer with BitConverter's byte order reversed, which is
 * big-endian on a little-endian machine.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class FlowMessageSender
    {
        public SendFlowCommand Command { get; set; }
        public FlowMessageSender(SendFlowCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// An exception thrown by Command.Ready escapes before the try block. In that case the
        /// stream is never built and Finish is not awaited.
        /// </summary>
        public async Task Send(NotificationSessionModel model)
        {
            await Command.Ready();
            using (MemoryStream memStream = new MemoryStream(5000))
            {
                using (BinaryWriter bw = new BinaryWriter(memStream))
                {
                    try
                    {
                        var message = Command.GetMessage();
                        // Whether the JSON body goes to the flow log depends on the command name.
                        // The frame bytes are the same either way.
                        ToBuffer(bw, Command.GetJsonString(), ProtocolConstants.IsPossibleToWriteLog(message.Cmd));
                        await model.Connection.SendPacketAsync(memStream.ToArray());
                        LogManager.Instance.Write("[<->] <<<<<<<<<< Sent (" + message.Cmd + ") <<<<<<<<<<", "Send");
                        LogManager.Instance.WriteAddress(model.Mac, "Send");
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Write("Exception : " + ex.Message, "Send");
                        LogManager.Instance.Write(ex.StackTrace, "Send");
                    }
                }
            }
            await Command.Finish();
        }

        /// <summary>
        /// Frame layout: a 4-byte total length (HeaderByteCount plus the payload length), a 2-byte
        /// FixedTypeValue, a 4-byte payload length, then the encrypted payload. If Encrypt returns
        /// null, the method returns before writing anything.
        /// </summary>
        public void ToBuffer(BinaryWriter binaryWriter, string json, bool writeLog = true)
        {
            LogManager.Instance.WriteMessage("==================================================================================");
            LogManager.Instance.WriteMessage("# ToBuffer");
            byte[] encryptedBuffer = DataContracts.FlowMessageCipher.Encrypt(Encoding.UTF8.GetBytes(json));
            if (encryptedBuffer == null)
            {
                return;
            }

            // For example, a 300-byte encrypted payload gives a total of HeaderByteCount + 300.
            int totalLength = ProtocolConstants.HeaderByteCount + encryptedBuffer.Length;
            LogManager.Instance.WriteMessage("  └ Length: " + totalLength);
            if (writeLog)
            {
                LogManager.Instance.WriteFlowJsonMessage(json);
            }

            // On a little-endian machine a total of 356 (0x164) is written as the bytes 00 00 01
            // 64.
            binaryWriter.Write(GetReversedInt32Bytes(totalLength));
            binaryWriter.Write(GetReversedInt16Bytes(ProtocolConstants.FixedTypeValue));
            binaryWriter.Write(GetReversedInt32Bytes(encryptedBuffer.Length));
            binaryWriter.Write(encryptedBuffer);
            LogManager.Instance.WriteMessage("==================================================================================");
        }

        /// <summary>
        /// Reverses the native-order bytes from BitConverter. On little-endian hardware this yields
        /// big-endian order.
        /// </summary>
        private byte[] GetReversedInt32Bytes(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }

        private byte[] GetReversedInt16Bytes(short value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
