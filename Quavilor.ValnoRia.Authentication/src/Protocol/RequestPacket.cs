/*
 * Builds an outgoing request packet. The constructor fills the shared header fields and turns the
 * body into JSON text. GetJsonObject then lays these out for the base class's ToJson and
 * ToCommandBytes.
 */
using System.Runtime.Serialization;
using Windows.Data.Json;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.Devices.Bluetooth;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    [DataContract]
    public sealed class RequestPacket : RequestResponsePacketBase
    {
        private const string OpRealName = "op";
        private const string WindowsDescription = "windows";

        /// <summary>
        /// Packet operator to be requested.
        /// </summary>
        [DataMember(Name = "op")]
        public string Operation { get; set; }

        public RequestPacket(TagType tag, SubTagType subTag, string operation, 
            IRequestBodyPacket body, string localDeviceId, ulong localBluetoothAddress, string deviceName, int version)
        {
            // Runs first so that every request gets Description "windows" and DeviceType set to
            // the PC kind.
            this.SetDefaultWindowsRequests();
            
            this.Tag = tag;
            this.SubTag = subTag;
            this.Operation = operation;
            // The body is serialized once, here. Later changes to the body object don't reach the
            // packet, and a null body throws.
            this.Body = body.ToJson();
            this.DeviceId = localDeviceId;
            this.MacAddress = BluetoothInformation.ConvertPhysicalAddress(localBluetoothAddress);
            this.DeviceName = deviceName;
            this.Version = version;
        }

        private void SetDefaultWindowsRequests()
        {
            this.Description = WindowsDescription;
            this.DeviceType = (int)DeviceKind.PC;
        }
        
        protected override JsonObject GetJsonObject()
        {
            var jsonObject = new JsonObject();
            
            // Tag and SubTag aren't written to the JSON. ToCommandBytes puts them in the first two
            // header bytes instead.
            jsonObject.SetNamedValue(OpRealName, JsonValue.CreateStringValue(this.Operation));
            // The body goes in as a string value, so its JSON is escaped inside the outer object
            // rather than nested as an object.
            jsonObject.SetNamedValue(BodyRealName, JsonValue.CreateStringValue(this.Body));
            jsonObject.SetNamedValue(DescriptionRealName, JsonValue.CreateStringValue(this.Description));
            jsonObject.SetNamedValue(VersionRealName, JsonValue.CreateNumberValue(this.Version));
            jsonObject.SetNamedValue(DeviceIdRealName, JsonValue.CreateStringValue(this.DeviceId));
            jsonObject.SetNamedValue(MacAddressRealName, JsonValue.CreateStringValue(this.MacAddress));
            jsonObject.SetNamedValue(DeviceNameRealName, JsonValue.CreateStringValue(this.DeviceName));
            jsonObject.SetNamedValue(DeviceTypeRealName, JsonValue.CreateNumberValue(this.DeviceType));

            return jsonObject;
        }
    }
}
