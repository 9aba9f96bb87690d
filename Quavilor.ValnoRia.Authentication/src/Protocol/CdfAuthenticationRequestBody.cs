/*
 * Carries the nonces, HMAC and encrypted session key of an authentication request. The raw bytes
 * are Base64-encoded at construction, and ToJson flattens them with the request flags into a JSON
 * string, which RequestPacket embeds as its body.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Windows.Data.Json;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    [DataContract]
    public sealed class CdfAuthenticationRequestBody : IRequestBodyPacket
    {
        /// <summary>
        /// Service nonce, encoded as a Base64 string, sent to the companion.
        /// </summary>
        [DataMember(Name = "srvNonce")]
        public string SrvNonce { get; set; }

        /// <summary>
        /// Like SrvNonce, this holds the Base64 text of the byte array passed to the constructor,
        /// not the raw bytes.
        /// </summary>
        [DataMember(Name = "skNonce")]
        public string SkNonce { get; set; }

        [DataMember(Name = "dkNonce")]
        public string DkNonce { get; set; }
        
        /// <summary>
        /// Service HMAC, encoded as a Base64 string.
        /// </summary>
        [DataMember(Name = "srvHMAC")]
        public string SrvHmac { get; set; }

        /// <summary>
        /// Whether this is an enrollment request (True) or not (False).
        /// </summary>
        [DataMember(Name = "isEnrollRequest")]
        public Boolean IsEnrollRequest { get; set;  }

        /// <summary>
        /// The constructor doesn't set this. IsForUnlock, UnlockMethod and IsChangeMethodRequest
        /// stay false or 0 unless they are assigned before ToJson.
        /// </summary>
        [DataMember(Name = "isForUnlock")]
        public Boolean IsForUnlock { get; set; }
        
        [DataMember(Name = "unlockMethod")]
        public int UnlockMethod { get; set; }

        [DataMember(Name = "sessionKey")]
        public string EncryptedSessionKey { get; set;  }

        /// <summary>
        /// Defaults to an empty string, so ToJson sends "" for gearMACAddress when the caller never
        /// assigns it.
        /// </summary>
        [DataMember(Name = "gearMACAddress")]
        public string GearBluetoothAddress { get; set; } = String.Empty;

        [DataMember(Name = "isChangeMethodRequest")]
        public Boolean IsChangeMethodRequest { get; set; }

        public CdfAuthenticationRequestBody(byte[] srvNonce, byte[] skNonce, byte[] dkNonce, byte[] srvHmac, byte[] encryptedSessionKey)
        {
            // Each of the five arrays is encoded here. A null array makes Convert.ToBase64String
            // throw ArgumentNullException, so every argument must be non-null.
            this.SrvNonce = Convert.ToBase64String(srvNonce);
            this.SkNonce = Convert.ToBase64String(skNonce);
            this.DkNonce = Convert.ToBase64String(dkNonce);
            this.SrvHmac = Convert.ToBase64String(srvHmac);
            this.EncryptedSessionKey = Convert.ToBase64String(encryptedSessionKey);
        }

        /// <summary>
        /// Builds the JSON by hand. The keys repeat the DataMember names, so renaming one without
        /// the other makes the two descriptions of the format disagree.
        /// </summary>
        public string ToJson()
        {
            var jsonObject = new JsonObject();

            jsonObject.SetNamedValue("srvNonce", JsonValue.CreateStringValue(this.SrvNonce));
            jsonObject.SetNamedValue("skNonce", JsonValue.CreateStringValue(this.SkNonce));
            jsonObject.SetNamedValue("dkNonce", JsonValue.CreateStringValue(this.DkNonce));
            jsonObject.SetNamedValue("srvHMAC", JsonValue.CreateStringValue(this.SrvHmac));
            jsonObject.SetNamedValue("isEnrollRequest", JsonValue.CreateBooleanValue(this.IsEnrollRequest));
            jsonObject.SetNamedValue("isForUnlock", JsonValue.CreateBooleanValue(this.IsForUnlock));
            // The int becomes a JSON number (a double), which holds any int value exactly.
            jsonObject.SetNamedValue("unlockMethod", JsonValue.CreateNumberValue(this.UnlockMethod));
            jsonObject.SetNamedValue("gearMACAddress", JsonValue.CreateStringValue(this.GearBluetoothAddress));
            jsonObject.SetNamedValue("sessionKey", JsonValue.CreateStringValue(this.EncryptedSessionKey));
            jsonObject.SetNamedValue("isChangeMethodRequest", JsonValue.CreateBooleanValue(this.IsChangeMethodRequest));

            return jsonObject.Stringify();
        }
    }
}
