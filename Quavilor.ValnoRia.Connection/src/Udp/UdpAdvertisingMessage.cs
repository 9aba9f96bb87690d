/*
 * Encodes a discovery message as JSON and encrypts it with AES-CBC for sending, and reverses both
 * steps when a datagram arrives. ToJson writes the same key names the DataMember attributes
 * declare, so Create can deserialize with JsonDataSerializer what ToEncryptedBytes produced.
 * Encrypt and Decrypt share the key from CreateKey and an IV built the same way, which lets either
 * side decrypt the other's packets.
 */
using Quavilor.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Runtime.Serialization;
using System.Text;
using Quavilor.Data.Json;
using Windows.Data.Json;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Connection.Udp
{
    [DataContract]
    public class UdpAdvertisingMessage
    {
        [DataMember(Name = "requestType")]
        public int RequestType { get; set; }

        [DataMember(Name = "protocolName")]
        public string ProtocolName { get; set; }

        [DataMember(Name = "deviceID")]
        public string DeviceId { get; set; }

        [DataMember(Name = "deviceIDToFind")]
        public string DeviceIdToFind { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "deviceIP")]
        public string DeviceIp { get; set; }

        [DataMember(Name = "portNumber")]
        public int PortNumber { get; set; }

        [DataMember(Name = "notiPortNumber")]
        public int NotificationPortNumber { get; set; }

        [DataMember(Name = "deviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// Sets both the IV size and the key size to 16 bytes, one AES block.
        /// </summary>
        private const int KeyLength = 16;

        /// <summary>
        /// The protocol name, both port numbers and the device type are fixed here; only the ids
        /// and the name vary between messages.
        /// </summary>
        public UdpAdvertisingMessage(string deviceId, string deviceIdToFind, string deviceName)
        {
            RequestType = 0;
            ProtocolName = "_valnoriaauth._tcp";
            DeviceId = deviceId;
            DeviceIdToFind = deviceIdToFind;
            DeviceName = deviceName;
            PortNumber = 45921;
            NotificationPortNumber = 45922;
            DeviceType = ((int)Quavilor.Foundation.Devices.DeviceClass.PC).ToString();
        }

        public string ToJson()
        {
            JsonObject json = new JsonObject();

            json.SetNamedValue("requestType", JsonValue.CreateNumberValue(RequestType));
            json.SetNamedValue("protocolName", JsonValue.CreateStringValue(ProtocolName));
            json.SetNamedValue("deviceID", JsonValue.CreateStringValue(DeviceId));
            json.SetNamedValue("deviceIDToFind", JsonValue.CreateStringValue(DeviceIdToFind));
            json.SetNamedValue("deviceName", JsonValue.CreateStringValue(DeviceName));
            json.SetNamedValue("portNumber", JsonValue.CreateNumberValue(PortNumber));
            json.SetNamedValue("notiPortNumber", JsonValue.CreateNumberValue(NotificationPortNumber));
            json.SetNamedValue("deviceType", JsonValue.CreateStringValue(DeviceType));

            return json.Stringify();
        }

        public byte[] ToEncryptedBytes()
        {
            var json = ToJson();

            LogManager.Instance.WriteUdpAdvertisingMessageToEncryptedBytes(json);

            var data = Encoding.UTF8.GetBytes(json);

            return Encrypt(data);
        }

        /// <summary>
        /// Returns null for null input. It also returns null after logging any failure, such as a
        /// padding error from the wrong key or cut-off data, or JSON that cannot be deserialized.
        /// </summary>
        public static UdpAdvertisingMessage Create(byte[] encryptedData)
        {
            UdpAdvertisingMessage message = null;
            try
            {
                if (encryptedData != null)
                {
                    var decryptData = Decrypt(encryptedData);
                    var json = Encoding.UTF8.GetString(decryptData);

                    LogManager.Instance.WriteUdpAdvertisingMessageCreate(json);

                    message = JsonDataSerializer.Deserialize<UdpAdvertisingMessage>(json);
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.Write("Exception : " + exception);
            }

            return message;
        }

        /// <summary>
        /// PKCS5 padding grows the output to the next multiple of 16 bytes, so 100 bytes of JSON
        /// become 112, and input that is already a multiple of 16 gains a full extra block. Returns
        /// null for null input.
        /// </summary>
        private static byte[] Encrypt(byte[] data)
        {
            byte[] encryptedData = null;
            if (data != null)
            {
                byte[] iv = new byte[KeyLength];

                Org.BouncyCastle.Crypto.IBufferedCipher cp = CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");

                var key = CreateKey();

                cp.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), iv));
                encryptedData = cp.DoFinal(data);
            }

            return encryptedData;
        }

        private static byte[] Decrypt(byte[] encryptedData)
        {
            byte[] data = null;
            if (encryptedData != null)
            {
                byte[] iv = new byte[KeyLength];

                Org.BouncyCastle.Crypto.IBufferedCipher cp = CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");

                // Derived afresh on every call; the derivation is deterministic, so it yields the
                // same key each time.
                var key = CreateKey();

                cp.Init(false, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), iv));
                data = cp.DoFinal(encryptedData);
            }

            return data;
        }

        /// <summary>
        /// Derives the 16-byte AES key. The seed's UTF-8 bytes are encrypted with AES-CBC, using
        /// the seed's first 16 characters as the cipher key and the new key array as the IV. The
        /// result is Base64-encoded, and its first 16 characters become the key bytes. Base64
        /// output is ASCII, so 16 characters always give exactly 16 bytes, an AES-128 key.
        /// </summary>
        private static byte[] CreateKey()
        {
            byte[] key = new byte[KeyLength];

            string data = "KEY_SEED_PLACEHOLDER";
            var bytes = Encoding.UTF8.GetBytes(data);

            // This string becomes the cipher key below, while the array named key is passed as the
            // IV. The seed must be at least 16 characters or Substring throws.
            string iv = data.Substring(0, KeyLength);
            var ivBytes = Encoding.UTF8.GetBytes(iv);

            Org.BouncyCastle.Crypto.IBufferedCipher cp = CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");
            cp.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", ivBytes), key));

            var dataString = Convert.ToBase64String(cp.DoFinal(bytes));

            var dataSubString = dataString.Substring(0, KeyLength);

            return Encoding.UTF8.GetBytes(dataSubString);
        }
    }
}
