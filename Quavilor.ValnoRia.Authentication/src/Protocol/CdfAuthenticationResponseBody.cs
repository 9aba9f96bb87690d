/*
 * Parses an authentication response body and exposes its Base64 HMACs and session key as decoded
 * buffers or bytes. The text is decoded again on every property read.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Serialization;
using Quavilor.Data.Json;
using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    [DataContract]
    public sealed class CdfAuthenticationResponseBody
    {
        public IBuffer DkHmacBuffer
        {
            // Throws if DkHmac is null or not valid Base64. Each read allocates a new buffer.
            get { return Convert.FromBase64String(this.DkHmac).AsBuffer(); }
        }

        public IBuffer SkHmacBuffer
        {
            get { return Convert.FromBase64String(this.SkHmac).AsBuffer(); }
        }

        public byte[] EncryptedSessionKeyBytes
        {
            get
            {
                byte[] result = null;

                // Unlike the HMAC getters, a missing or empty key yields null instead of an
                // exception, so callers must check the result for null.
                if (String.IsNullOrEmpty(this.EncryptedSessionKey) == false)
                {
                    result = Convert.FromBase64String(this.EncryptedSessionKey);
                }
                
                return result;
            }
        }

        /// <summary>
        /// Result of the authentication, read from the errorCode key.
        /// </summary>
        [DataMember(Name = "errorCode")]
        public CdfAuthenticationResultType ErrorCode { get; set; }

        /// <summary>
        /// Companion HMAC, encoded as a Base64 string.
        /// </summary>
        [DataMember(Name = "dkHMAC")]
        public string DkHmac { get; set; }

        /// <summary>
        /// Session key HMAC, encoded as a Base64 string.
        /// </summary>
        [DataMember(Name = "skHMAC")]
        public string SkHmac { get; set; }
        
        [DataMember(Name = "sessionKey")]
        public string EncryptedSessionKey { get; set; }
        
        public CdfAuthenticationResponseBody(string body)
        {
            // Deserializes into a temporary instance, then copies its four contract fields onto
            // this one.
            var bodyClass = JsonDataSerializer.Deserialize<CdfAuthenticationResponseBody>(body);
            
            ErrorCode = bodyClass.ErrorCode;
            DkHmac = bodyClass.DkHmac;
            SkHmac = bodyClass.SkHmac;
            EncryptedSessionKey = bodyClass.EncryptedSessionKey;
        }
    }
}
