/*
 * Parses one framed, encrypted packet from a binary stream into JSON text, then turns that text
 * into a receive command and runs it. The public Receive logs the address. FromBuffer then reads a
 * total length, a type field and a JSON length, each with its bytes reversed before conversion,
 * and checks before each read that enough bytes remain. Any shortfall or failed decrypt ends the
 * call with nothing executed. The decrypted text is kept in jsonString, which the private Receive
 * passes to RecvFlowCommandFactory, may force to protocol version 2, and then awaits the command's
 * Execute.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class FlowMessageReceiver
    {
        /// <summary>
        /// Matched as a plain substring anywhere in the decrypted JSON, not against a particular
        /// field.
        /// </summary>
        private static readonly string RequestCancelWiFiP2PConnectingMessage = "REQ_CANCEL_WIFIP2P_CONNECTING";

        /// <summary>
        /// Carries the decrypted JSON from FromBuffer to the private Receive; it is overwritten
        /// only when decryption succeeds.
        /// </summary>
        private string jsonString = string.Empty;
        /// <summary>
        /// Replaced on every successfully parsed packet, and set to null when the factory returns
        /// null.
        /// </summary>
        public RecvFlowCommand Command { get; set; }

        public FlowMessageReceiver()
        {
        }

        public async Task Receive(BinaryReader br, string mac)
        {
            LogManager.Instance.WriteAddress(mac);

            // A false result stops here, so the factory and Execute are never reached for a short
            // or undecryptable packet.
            if (!await FromBuffer(br))
                return;

            await Receive();
        }

        private async Task<bool> FromBuffer(BinaryReader binaryReader)
        {
            LogManager.Instance.WriteMessage("==================================================================================");
            LogManager.Instance.WriteMessage("# FromBuffer");

            // The total length includes the header; the data length is derived from it further
            // down by subtracting HeaderByteCount.
            int totalPacketLength = GetLengthFromBytes(binaryReader, ProtocolConstants.TotalPacketLengthByteCount);
            LogManager.Instance.WriteMessage("  └ Total Length: " + totalPacketLength);

            // The type is read and logged but not otherwise used.
            if (IsParsingFailed(binaryReader, ProtocolConstants.ZeroOneByteCount))
                return false;

            ReadType(binaryReader);

            // Requires room for the JSON length field plus a minimum amount of data before the
            // length is read, so a packet that ends right after the type is rejected.
            if (IsParsingFailed(binaryReader, ProtocolConstants.JsonLengthByteCount + ProtocolConstants.MinimumDataByteCount))
                return false;

            int jsonLength = GetLengthFromBytes(binaryReader, ProtocolConstants.JsonLengthByteCount);
            LogManager.Instance.WriteMessage("  └ Json Length: " + jsonLength);

            if (IsParsingFailed(binaryReader, jsonLength))
                return false;

            // With a total of 300 and a header count of H, 300 − H bytes are decrypted; a total
            // smaller than the header makes this negative and the packet is rejected.
            int dataLength = totalPacketLength - ProtocolConstants.HeaderByteCount;
            if (dataLength < 0 || IsParsingFailed(binaryReader, dataLength))
                return false;

            // The derived data length, not jsonLength, sets how many bytes go to the decryptor.
            return TryGetJsonString(binaryReader, dataLength);
        }

        /// <summary>
        /// On a little-endian host the reversal makes the first byte on the wire the most
        /// significant, so the four bytes 00 00 01 2C give 300.
        /// </summary>
        private int GetLengthFromBytes(BinaryReader binaryReader, int count)
        {
            byte[] bytes = binaryReader.ReadBytes(count);
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        private void ReadType(BinaryReader binaryReader)
        {
            byte[] bytesType = binaryReader.ReadBytes(ProtocolConstants.ZeroOneByteCount);
            Array.Reverse(bytesType);

            short type = BitConverter.ToInt16(bytesType, 0);
            LogManager.Instance.WriteMessage("  └ Type: " + type);
        }

        private bool TryGetJsonString(BinaryReader binaryReader, int jsonLength)
        {
            // A null result from FlowMessageCipher.Decrypt becomes false here and leaves
            // jsonString unchanged.
            byte[] plainTextBytes = FlowMessageCipher.Decrypt(binaryReader.ReadBytes(jsonLength));
            if (plainTextBytes == null)
            {
                return false;
            }

            jsonString = Encoding.UTF8.GetString(plainTextBytes);
            return true;
        }

        /// <summary>
        /// True when fewer than NumberOfBytesToRemain bytes lie between the stream's position and
        /// its end. Because it uses Length and Position, the base stream must be seekable.
        /// </summary>
        private bool IsParsingFailed(BinaryReader binaryReader, long NumberOfBytesToRemain)
        {
            if (GetRemainingBytes(binaryReader) < NumberOfBytesToRemain)
            {
                LogManager.Instance.WriteMessage("Parsing failed, UnCosummedBuffer: " + GetRemainingBytes(binaryReader));
                return true;
            }

            return false;
        }

        private long GetRemainingBytes(BinaryReader binaryReader)
        {
            return binaryReader.BaseStream.Length - binaryReader.BaseStream.Position;
        }

        private async Task Receive()
        {
            // A null command or a command without a message ends processing silently, with nothing
            // logged or executed.
            Command = RecvFlowCommandFactory.Create(jsonString);
            if (Command == null)
                return;

            if (Command.GetMessage() == null)
                return;

            // The raw JSON is logged only for command names that ProtocolConstants allows.
            if (ProtocolConstants.IsPossibleToWriteLog(Command.GetCommandName()))
                LogManager.Instance.WriteFlowJsonMessage(jsonString);

            LogManager.Instance.WriteMessage("==================================================================================");
            LogManager.Instance.Write("[<->] >>>>>>>>>> Received (" + Command.GetCommandName() + ") >>>>>>>>>>");

            // Runs before the version is logged, so the log shows any forced value.
            CheckProtocolVersion2();

            LogManager.Instance.WriteMessage("==================================================================================");
            LogManager.Instance.WriteMessage("[FlowMessageReceiver][Receive]");
            LogManager.Instance.WriteMessage(string.Format(" └ VERSION: {0}", Command.GetProtocolVersion()));
            LogManager.Instance.WriteMessage(" └ CMD: " + Command.GetCommandName());
            await Command.Execute();
            LogManager.Instance.WriteMessage("==================================================================================");
            LogManager.Instance.WriteMessage("");
        }

        private void CheckProtocolVersion2()
        {
            // Any occurrence of the marker sets ProtocolVersion to 2, overriding the parsed value.
            if (jsonString.Contains(RequestCancelWiFiP2PConnectingMessage))
                Command.GetMessage().ProtocolVersion = 2;
        }
    }
}
