using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Windows.Data.Json;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Common header fields for the JSON frames in both directions. It also builds the binary
    /// frame: tag, subtag, two-byte length, then UTF-8 JSON.
    /// </summary>
    [DataContract]
    public abstract class RequestResponsePacketBase
    {
        #region the fields of actual name

        protected const string BodyRealName = "body";
        protected const string VersionRealName = "VERSION";
        protected const string DeviceIdRealName = "deviceID";
        protected const string MacAddressRealName = "MACAddress";
        protected const string DeviceNameRealName = "deviceName";
        protected const string DescriptionRealName = "description";
        protected const string DeviceTypeRealName = "deviceType";
        #endregion
        
        #region the fields of protocol definition

        /// <summary>
        /// Carried only in the binary header, never in the JSON.
        /// </summary>
        public TagType Tag { get; set; }

        public SubTagType SubTag { get; set; }
        #endregion

        #region the fields of data serial numbering

        /// <summary>
        /// Authentication message key value to be requested. Json request message consists of key-value pairs according to each key value.
        /// </summary>
        [DataMember(Name = "body")]
        public string Body { get; set; }

        /// <summary>
        /// Version number.
        /// </summary>
        [DataMember(Name = "VERSION")]
        public int Version { get; set; }

        /// <summary>
        /// Unique ID of device being transmitted.
        /// </summary>
        [DataMember(Name = "deviceID")]
        public string DeviceId { get; set; }

        /// <summary>
        /// MAC Address of device being transmitted.
        /// </summary>
        [DataMember(Name = "MACAddress")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Name of device being transmitted.
        /// </summary>
        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Description of device being transmitted ("windows").
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Device type of device being transmitted. 3 means "Windows".
        /// </summary>
        [DataMember(Name = "deviceType")]
        public int DeviceType { get; set; }
        #endregion
        
        /// <summary>
        /// Each subclass decides which fields go into the JSON and under which keys.
        /// </summary>
        protected abstract JsonObject GetJsonObject();

        public string ToJson()
        {
            return GetJsonObject().Stringify();
        }
        
        /// <summary>
        /// Frame layout is tag, subtag, length high byte, length low byte, then the JSON bytes. For
        /// example, 300 bytes of JSON (0x012C) give the header bytes 0x01 and 0x2C.
        /// </summary>
        public byte[] ToCommandBytes()
        {
            var commandBytesList = new List<byte>();

            var requestJsonMessage = this.ToJson();
            // The full JSON, including the body, is handed to the log before it is sent.
            LogManager.Instance.WriteRequestResponsePacketBase(requestJsonMessage);

            // The length counts UTF-8 bytes, not characters, so names with non-ASCII text make it
            // larger than the string length.
            var jsonBytes = Encoding.UTF8.GetBytes(requestJsonMessage);
            // The cast to ushort wraps silently when the JSON exceeds 65535 bytes, and the header
            // would then understate the payload.
            var jsonBytesLengthBytes = System.BitConverter.GetBytes((ushort)jsonBytes.Length);

            // Tag and subtag are truncated to a single byte each.
            commandBytesList.Add((byte)this.Tag);
            commandBytesList.Add((byte)this.SubTag);
            // BitConverter follows machine byte order. On little-endian Windows, index 1 is the
            // high byte, so the length goes out high byte first.
            commandBytesList.Add(jsonBytesLengthBytes[1]);
            commandBytesList.Add(jsonBytesLengthBytes[0]);

            return commandBytesList.Concat(jsonBytes).ToList().ToArray();
        }
    }
}
