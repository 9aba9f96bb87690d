/*
 * Represents a response packet, either parsed from received bytes or built for sending. Parsing
 * reads Tag and SubTag from the frame header that ToCommandBytes writes, then deserializes the
 * rest as JSON. Building mirrors RequestPacket but carries a status code instead of an operation.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Windows.Data.Json;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.Data.Json;
using Quavilor.Devices.Bluetooth;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    [DataContract]
    public sealed class ResponsePacket : RequestResponsePacketBase
    {
        private const string StatusCodeRealName = "statusCode";
        
        /// <summary>
        /// Packet status code.
        /// </summary>
        [DataMember(Name = "statusCode")]
        public StatusCode StatusCode { get; set; }
        
        public ResponsePacket(byte[] response)
        {
            // Frame layout: byte 0 is the tag, byte 1 the subtag, bytes 2 and 3 the big-endian
            // JSON length, and the UTF-8 JSON follows.
            this.Tag = (TagType)response[0];
            this.SubTag = (SubTagType)response[1];
            
            // The length bytes aren't checked. Everything from offset 4 to the end is taken as
            // JSON, so a 54-byte array gives 50 bytes of text. An array shorter than 4 bytes
            // throws.
            var responseJson = Encoding.UTF8.GetString(response, 4, response.Length - 4);
            LogManager.Instance.WriteResponsePacket(responseJson);

            var bodyClass = JsonDataSerializer.Deserialize<ResponsePacket>(responseJson);
            this.StatusCode = bodyClass.StatusCode;
            this.Body = bodyClass.Body;
            this.Version = bodyClass.Version;
            this.DeviceId = bodyClass.DeviceId;
            this.MacAddress = bodyClass.MacAddress;
            this.DeviceName = bodyClass.DeviceName;
            this.Description = bodyClass.Description;
            this.DeviceType = bodyClass.DeviceType;
        }

        public ResponsePacket(TagType tag, SubTagType subTag, StatusCode statusCode, 
            IRequestBodyPacket body, string localDeviceId, ulong localBluetoothAddress, string deviceName, int version)
        {
            this.Tag = tag;
            this.SubTag = subTag;
            this.StatusCode = statusCode;
            this.Body = body.ToJson();
            this.DeviceId = localDeviceId;
            this.MacAddress = BluetoothInformation.ConvertPhysicalAddress(localBluetoothAddress);
            this.DeviceName = deviceName;
            this.Version = version;
            // Description is left unset here, and GetJsonObject writes neither it nor deviceType.
            this.DeviceType = (int)DeviceKind.PC;
        }

        protected override JsonObject GetJsonObject()
        {
            var jsonObject = new JsonObject();
            
            jsonObject.SetNamedValue(BodyRealName, JsonValue.CreateStringValue(this.Body));
            // The status code goes out as its numeric value.
            jsonObject.SetNamedValue(StatusCodeRealName, JsonValue.CreateNumberValue((int)this.StatusCode));
            jsonObject.SetNamedValue(VersionRealName, JsonValue.CreateNumberValue(this.Version));
            jsonObject.SetNamedValue(DeviceIdRealName, JsonValue.CreateStringValue(this.DeviceId));
            jsonObject.SetNamedValue(MacAddressRealName, JsonValue.CreateStringValue(this.MacAddress));
            jsonObject.SetNamedValue(DeviceNameRealName, JsonValue.CreateStringValue(this.DeviceName));

            return jsonObject;
        }

        public DeviceKind GetDeviceType()
        {
            // The cast doesn't check that the number names a defined DeviceKind member.
            return (DeviceKind) this.DeviceType;
        }
    }
}
