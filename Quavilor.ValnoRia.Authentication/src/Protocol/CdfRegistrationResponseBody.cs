using System;
using System.Runtime.Serialization;
using Quavilor.Data.Json;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Parsed registration reply. It carries the companion's key, its challenge, its capabilities
    /// and its identity.
    /// </summary>
    [DataContract]
    public sealed class CdfRegistrationResponseBody
    {
        /// <summary>
        /// Decodes on every read. Throws if PublicKey is null or is not valid Base64.
        /// </summary>
        public byte[] PublicKeyBytes
        {
            get { return Convert.FromBase64String(this.PublicKey); }
        }

        /// <summary>
        /// Decodes on every read. Throws if Challenge is null or is not valid Base64.
        /// </summary>
        public byte[] ChallengeBytes
        {
            get { return Convert.FromBase64String(this.Challenge); }
        }

        /// <summary>
        /// Public key, encoded as a Base64 String, for encrypting a session key.
        /// </summary>
        [DataMember(Name = "publicKey")]
        public string PublicKey { get; set; }
        
        /// <summary>
        /// Random number, encoded as a Base64 String, used for authentication using public key.
        /// </summary>
        [DataMember(Name = "challenge")]
        public string Challenge { get; set; }

        /// <summary>
        /// Support (True) or Not (False) for Quavilor Pass.
        /// </summary>
        [DataMember(Name = "isQuavilorPassSupported")]
        public Boolean IsQuavilorPassSupported { get; set; }

        /// <summary>
        /// Support for fingerprint (True) or Not(False).
        /// </summary>
        [DataMember(Name = "isLegacyFingerAvailable")]
        public Boolean IsLegacyFingerAvailable { get; set; }

        /// <summary>
        /// DataContract deserialization does not run initializers. When the reply omits this field,
        /// the copied value is the enum's zero value, not this default.
        /// </summary>
        [DataMember(Name = "supportedBioAuthType")]
        public SupportedBioAuthType SupportedBioAuthType { get; set; } = 
            SupportedBioAuthType.BIO_AUTH_TYPE_NONE;

        /// <summary>
        /// The same rule applies here: a missing field arrives as the enum's zero value, not as
        /// this initializer.
        /// </summary>
        [DataMember(Name = "fingerSensorPosition")]
        public FingerSensorPosition FingerSensorPosition { get; set; } =
            FingerSensorPosition.SEM_SENSOR_POSITION_HOMEKEY;

        #region Fields of that following that identify the companion
        /// <summary>
        /// Device Name of companion.
        /// </summary>
        [DataMember(Name = "companionName")]
        public string CompanionName { get; set; }
        
        /// <summary>
        /// BlueTooth Physical Address of companion.
        /// </summary>
        [DataMember(Name = "companionBluetoothAddress")]
        public UInt64 CompanionBluetoothAddress { get; set; }
        #endregion

        /// <summary>
        /// Every field is copied from the deserialized instance. That copy overwrites the
        /// initializers above even when the reply left a field out.
        /// </summary>
        public CdfRegistrationResponseBody(string body)
        {
            var bodyClass = JsonDataSerializer.Deserialize<CdfRegistrationResponseBody>(body);

            this.PublicKey = bodyClass.PublicKey;
            this.Challenge = bodyClass.Challenge;
            this.IsQuavilorPassSupported = bodyClass.IsQuavilorPassSupported;
            this.IsLegacyFingerAvailable = bodyClass.IsLegacyFingerAvailable;
            this.CompanionName = bodyClass.CompanionName;
            this.CompanionBluetoothAddress = bodyClass.CompanionBluetoothAddress;
            this.SupportedBioAuthType = bodyClass.SupportedBioAuthType;
            this.FingerSensorPosition = bodyClass.FingerSensorPosition;
        }
    }
}
