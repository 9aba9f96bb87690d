// Stand-in for the phone: one authentication connection from the PC. It reads the frames
// (tag, subtag, two-byte length, JSON), answers each keep-alive with one, and plays the phone's
// side: pairing (ECDH P-256 on the PC's curve, the challenge HMAC, the PIN, the PIN confirm) and
// authentication (dkHMAC, skHMAC over dkHMAC and the skNonce, its half of the session key).
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Authentication.Protocol;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using Windows.Data.Json;

namespace Phone
{
    internal sealed class AuthenticationSession
    {
        private static readonly int Version = AuthenticationVersion.Create().GetPCVersion();

        private readonly PhoneDevice phone;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private string pcId;
        private string pcName;
        private byte[] secret;

        internal AuthenticationSession(PhoneDevice phone, TcpClient client)
        {
            this.phone = phone;
            this.client = client;
            stream = client.GetStream();
        }

        internal async Task RunAsync()
        {
            try
            {
                byte[] tag;
                while ((tag = await NotificationChannel.ReadAsync(stream, 2)) != null)
                {
                    if (tag[0] == 0xFF && (tag[1] == 0xFD || tag[1] == 0xFE))
                    {
                        await stream.WriteAsync(new byte[] { 0xFF, 0xFD }, 0, 2);
                        continue;
                    }

                    var length = await NotificationChannel.ReadAsync(stream, 2);
                    var value = await NotificationChannel.ReadAsync(stream, length[0] << 8 | length[1]);
                    var packet = new ResponsePacket(tag.Concat(length).Concat(value).ToArray());
                    pcId = packet.DeviceId;
                    pcName = packet.DeviceName;
                    switch (packet.SubTag)
                    {
                        case SubTagType.RegistrationRequest:
                            await OnRegistrationRequest(JsonDataSerializer.Deserialize<CdfRegistrationRequestBody>(packet.Body));
                            break;
                        case SubTagType.PinConfirmResponse:
                            await OnPinConfirm(packet.StatusCode);
                            break;
                        case SubTagType.AuthenticationRequest:
                            await OnAuthenticationRequest(JsonDataSerializer.Deserialize<CdfAuthenticationRequestBody>(packet.Body));
                            break;
                    }
                }
            }
            catch (IOException)
            {
            }

            client.Close();
            Console.WriteLine("Closed : " + pcName);
        }

        /// <summary>
        /// Null when the PC closes the connection first.
        /// </summary>
        private async Task OnRegistrationRequest(CdfRegistrationRequestBody request)
        {
            if (phone.PairedPcs.Read().Count(x => x.PcId != pcId) >= phone.MaxPcs)
            {
                Console.WriteLine("Refused : " + pcName + " (maximum devices registered: " + phone.MaxPcs + ")");
                await SendAsync(SubTagType.RegistrationResponse, StatusCode.MaximumDeviceRegistered, new JsonObject(), phone.MaxPcs.ToString());
                return;
            }

            // The phone's key pair is made on the curve of the PC's key, and the secret is the
            // agreed X coordinate as a signed big-endian number, as on the PC.
            var pcKey = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(request.PublicKey));
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(pcKey.Parameters, new SecureRandom()));
            var keys = generator.GenerateKeyPair();
            var agreement = new ECDHBasicAgreement();
            agreement.Init(keys.Private);
            secret = agreement.CalculateAgreement(pcKey).ToByteArray();

            phone.Pin = new BigInteger(secret).Mod(BigInteger.Two.Pow(32)).Mod(BigInteger.Ten.Pow(6)).ToString(10);
            Console.WriteLine("PIN : " + phone.Pin + " (pairing with " + pcName + ")");

            var body = new JsonObject();
            body.SetNamedValue("publicKey", JsonValue.CreateStringValue(Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public).GetEncoded())));
            body.SetNamedValue("challenge", JsonValue.CreateStringValue(Convert.ToBase64String(Hmac(secret, Convert.FromBase64String(request.Challenge)))));
            body.SetNamedValue("isQuavilorPassSupported", JsonValue.CreateBooleanValue(false));
            body.SetNamedValue("supportedBioAuthType", JsonValue.CreateNumberValue((int)SupportedBioAuthType.BIO_AUTH_TYPE_NONE));
            body.SetNamedValue("companionName", JsonValue.CreateStringValue(phone.DeviceName));
            await SendAsync(SubTagType.RegistrationResponse, StatusCode.Success, body, string.Empty);
        }

        /// <summary>
        /// The phone confirms what the PC's user chose; a confirmed PC is kept with the keys made
        /// from the secret: SHA-512, the first half the DeviceKey, the second the AuthKey.
        /// </summary>
        private async Task OnPinConfirm(StatusCode statusCode)
        {
            var result = ConfirmPinResultType.CDF_CONFIRM_PIN_ERRORCODE_USERCANCELED;
            if (statusCode == StatusCode.PinConfirmed)
            {
                byte[] keys;
                using (var sha512 = SHA512.Create())
                {
                    keys = sha512.ComputeHash(secret);
                }

                phone.PairedPcs.Add(new PairedPc { PcId = pcId, PcName = pcName, DeviceKey = keys.Take(32).ToArray(), AuthKey = keys.Skip(32).ToArray() });
                result = ConfirmPinResultType.OK;
                Console.WriteLine("Paired : " + pcName);
            }
            else
            {
                Console.WriteLine("PIN canceled : " + pcName);
            }

            var body = new JsonObject();
            body.SetNamedValue("confirmPinResult", JsonValue.CreateNumberValue((uint)result));
            await SendAsync(SubTagType.PinConfirmResponse, statusCode, body, string.Empty);
        }

        /// <summary>
        /// A PC the phone isn't paired with is told it has been deleted here.
        /// </summary>
        private async Task OnAuthenticationRequest(CdfAuthenticationRequestBody request)
        {
            var body = new JsonObject();
            var pc = phone.PairedPcs.Find(pcId);
            if (pc == null)
            {
                Console.WriteLine("Not paired : " + pcName);
                body.SetNamedValue("errorCode", JsonValue.CreateNumberValue((uint)CdfAuthenticationResultType.CDF_AUTH_ERRORCODE_DEVICE_DELETED));
                await SendAsync(SubTagType.AuthenticationResponse, StatusCode.Success, body, string.Empty);
                return;
            }

            var srvNonce = Convert.FromBase64String(request.SrvNonce);
            var dkNonce = Convert.FromBase64String(request.DkNonce);
            var skNonce = Convert.FromBase64String(request.SkNonce);
            var cipher = new AesCbcPkcs5PaddingCipher(pc.AuthKey);
            var pcHalf = cipher.DecryptData(Convert.FromBase64String(request.EncryptedSessionKey));
            var phoneHalf = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(phoneHalf);
            }

            var dkHmac = Hmac(pc.DeviceKey, srvNonce.Concat(dkNonce).Concat(skNonce).ToArray());
            var skHmac = Hmac(phone.WrongSkHmac ? pc.DeviceKey : pc.AuthKey, dkHmac.Concat(skNonce).ToArray());
            phone.SessionKey = Hmac(phoneHalf, pcHalf);
            Console.WriteLine("Session key : " + BitConverter.ToString(phone.SessionKey).Replace("-", string.Empty) + " (" + pcName + ")");

            body.SetNamedValue("errorCode", JsonValue.CreateNumberValue((uint)CdfAuthenticationResultType.OK));
            body.SetNamedValue("dkHMAC", JsonValue.CreateStringValue(Convert.ToBase64String(dkHmac)));
            body.SetNamedValue("skHMAC", JsonValue.CreateStringValue(Convert.ToBase64String(skHmac)));
            body.SetNamedValue("sessionKey", JsonValue.CreateStringValue(Convert.ToBase64String(cipher.EncryptData(phoneHalf))));
            await SendAsync(SubTagType.AuthenticationResponse, StatusCode.Success, body, string.Empty);
        }

        private static byte[] Hmac(byte[] key, byte[] data)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        /// <summary>
        /// The header names this phone; the body goes as a JSON string.
        /// </summary>
        private async Task SendAsync(SubTagType subTag, StatusCode statusCode, JsonObject body, string description)
        {
            var json = new JsonObject();
            json.SetNamedValue("body", JsonValue.CreateStringValue(body.Stringify()));
            json.SetNamedValue("statusCode", JsonValue.CreateNumberValue((int)statusCode));
            json.SetNamedValue("VERSION", JsonValue.CreateNumberValue(Version));
            json.SetNamedValue("deviceID", JsonValue.CreateStringValue(phone.DeviceId));
            json.SetNamedValue("MACAddress", JsonValue.CreateStringValue(phone.MacAddress));
            json.SetNamedValue("deviceName", JsonValue.CreateStringValue(phone.DeviceName));
            json.SetNamedValue("description", JsonValue.CreateStringValue(description));
            json.SetNamedValue("deviceType", JsonValue.CreateNumberValue((int)DeviceKind.Phone));

            var value = Encoding.UTF8.GetBytes(json.Stringify());
            var frame = new byte[] { (byte)TagType.Cdf, (byte)subTag, (byte)(value.Length >> 8), (byte)value.Length }.Concat(value).ToArray();
            await stream.WriteAsync(frame, 0, frame.Length);
        }
    }
}
