using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Windows.Data.Json;
using Quavilor.Security.ExchangeActiveSyncProvisioning;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Body of a registration request. The byte inputs are stored as Base64, and the computer's
    /// name is read when the object is built.
    /// </summary>
    [DataContract]
    public sealed class CdfRegistrationRequestBody : IRequestBodyPacket
    {
        /// <summary>
        /// Public key, encoded as a Base64 string, used when encrypting the session key.
        /// </summary>
        [DataMember(Name = "publicKey")]
        public string PublicKey { get; set; }

        /// <summary>
        /// RFCOMM service identifier.
        /// </summary>
        [DataMember(Name = "rfcommServiceId")]
        public string RfcommServiceId { get; set; }
        
        /// <summary>
        /// Accessory device's manufacturer type.
        /// </summary>
        [DataMember(Name = "manufacturerType")]
        public ManufacturerType ManufacturerType { get; set; }

        /// <summary>
        /// It means that the PIN is currently shown on the accessory device (True) or not (False).
        /// </summary>
        [DataMember(Name = "isPinAvailable")]
        public Boolean IsPinAvailable { get; set; }
        
        #region Fields of following that identify the laptop
        
        /// <summary>
        /// Random number used for authentication via public key.
        /// </summary>
        [DataMember(Name = "challenge")]
        public string Challenge { get; set; }

        /// <summary>
        /// Name of the computer.
        /// </summary>
        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }
        #endregion
        
        /// <summary>
        /// publicKey and challenge must be non-null, because Convert.ToBase64String throws on null.
        /// </summary>
        public CdfRegistrationRequestBody(byte[] publicKey, byte[] challenge, string rfcommServiceId, ManufacturerType manufacturerType, bool isPinAvailable)
        {
            this.PublicKey = Convert.ToBase64String(publicKey);
            this.Challenge = Convert.ToBase64String(challenge);
            this.RfcommServiceId = rfcommServiceId;
            this.ManufacturerType = manufacturerType;
            this.IsPinAvailable = isPinAvailable;
            // Read from the local machine at construction time rather than passed in by the
            // caller.
            this.DeviceName = LocalDeviceInformation.GetLocalDeviceName();
        }
        
        /// <summary>
        /// Keys are written by hand and must match the DataMember names. ManufacturerType goes out
        /// as its integer value.
        /// </summary>
        public string ToJson()
        {
            var jsonObject = new JsonObject();

            jsonObject.SetNamedValue("publicKey", JsonValue.CreateStringValue(this.PublicKey));
            jsonObject.SetNamedValue("challenge", JsonValue.CreateStringValue(this.Challenge));
            jsonObject.SetNamedValue("rfcommServiceId", JsonValue.CreateStringValue(this.RfcommServiceId));
            jsonObject.SetNamedValue("manufacturerType", JsonValue.CreateNumberValue((int)this.ManufacturerType));
            jsonObject.SetNamedValue("isPinAvailable", JsonValue.CreateBooleanValue(this.IsPinAvailable));
            jsonObject.SetNamedValue("deviceName", JsonValue.CreateStringValue(this.DeviceName));

            return jsonObject.Stringify();
        }
    }
}
