/*
 * Runs one side of an ECDH exchange on NIST P-256 with Bouncy Castle and turns the shared secret
 * into keys, a PIN and a challenge check using Windows crypto APIs. All state lives in static
 * fields, so every user of the lazily created Instance shares one key pair, one remote key and one
 * secret. The exchange must run in order: CreateEcdhKeyPair, then SetRemotePubKey, then
 * CalculateSecret. Only after that do key derivation, the PIN and the HMAC check work on a real
 * secret. Reset clears the exchange so a new one can start.
 */
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Linq;
using Quavilor.Foundation.Diagnostics;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    internal class EcdhHelper
    {
        private static EcdhHelper instance = null;
        /// <summary>
        /// Created on first read; the instance itself carries nothing, since every field is static.
        /// </summary>
        public static EcdhHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EcdhHelper();
                }

                return instance;
            }
        }

        private const string Elliptic_Curve_Nist_P256 = "P-256";
        private const string ECDH_Algorithm = "ECDH";
        /// <summary>
        /// Armed with the local private key by CreateEcdhKeyPair; CalculateSecret runs it against
        /// the remote key.
        /// </summary>
        private static Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement ecdhKeyAgree = new Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement();
        /// <summary>
        /// DER encodings of the local pair: PKCS#8 PrivateKeyInfo for the private key,
        /// SubjectPublicKeyInfo for the public one.
        /// </summary>
        private static byte[] ecdhPriKey = null;
        private static byte[] ecdhPubKey = null;
        private static AsymmetricKeyParameter ecdhRemotePubKey = null;
        /// <summary>
        /// Zero at start and after Reset; null only after SetEcdhCalculatedSecretToNull.
        /// </summary>
        private static BigInteger ecdhCalculatedSecret = BigInteger.Zero;
        /// <summary>
        /// Fixed 32-byte buffers overwritten in place, so the getters hand out these same arrays.
        /// </summary>
        private static byte[] deviceKey = new byte[32];
        private static byte[] authKey = new byte[32];
        private static byte[] challengeData = null;

        /// <summary>
        /// Makes a fresh key pair on the named curve, arms the shared agreement with its private
        /// key and stores both keys encoded; any exception, such as from an unknown curve name, is
        /// logged and gives false.
        /// </summary>
        public bool CreateEcdhKeyPair(string ellipticCurveName = Elliptic_Curve_Nist_P256)
        {
            try
            {
                X9ECParameters p256ECParms = NistNamedCurves.GetByName(ellipticCurveName);
                ECDomainParameters p256EcParameters = new ECDomainParameters(p256ECParms.Curve, p256ECParms.G, p256ECParms.N, p256ECParms.H, p256ECParms.GetSeed());

                ECKeyPairGenerator p256kpg = new ECKeyPairGenerator();
                p256kpg.Init(new ECKeyGenerationParameters(p256EcParameters, new SecureRandom()));

                AsymmetricCipherKeyPair p256keys = p256kpg.GenerateKeyPair();

                ecdhKeyAgree.Init(p256keys.Private);
                ecdhPubKey = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(p256keys.Public).GetEncoded();
                ecdhPriKey = PrivateKeyInfoFactory.CreatePrivateKeyInfo(p256keys.Private).GetEncoded();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                return false;
            }

            return true;
        }

        public byte[] GetPubKey()
        {
            return ecdhPubKey;
        }

        /// <summary>
        /// Parses the peer key from DER SubjectPublicKeyInfo, the same form GetPubKey returns; null
        /// input or a parse failure is logged, gives false and keeps any earlier remote key.
        /// </summary>
        public bool SetRemotePubKey(byte[] sRemotePubKey)
        {
            bool ret = false;
            try
            {
                if (sRemotePubKey != null)
                {
                    ecdhRemotePubKey = PublicKeyFactory.CreateKey(sRemotePubKey);
                    ret = true;
                }
                else
                {
                    LogManager.Instance.Write("RemotePubKey is null");
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds a P-256 point from the x and y arrays and returns it in the SubjectPublicKeyInfo
        /// form that SetRemotePubKey accepts.
        /// </summary>
        public byte[] CreateRemotePubKeyForTesting()
        {
            byte[] key_d_of_GalaxyNote5_UWPTV_SPP = new byte[32];

            byte[] key_x_of_GalaxyNote5_UWPTV_SPP = new byte[32];

            byte[] key_y_of_GalaxyNote5_UWPTV_SPP = new byte[33];

            X9ECParameters p256ECParms = NistNamedCurves.GetByName(Elliptic_Curve_Nist_P256);
            ECDomainParameters p256EcParameters = new ECDomainParameters(p256ECParms.Curve, p256ECParms.G,
                                                                                p256ECParms.N, p256ECParms.H, p256ECParms.GetSeed());

            Org.BouncyCastle.Math.EC.FpCurve curve = (Org.BouncyCastle.Math.EC.FpCurve)p256ECParms.Curve;

            Org.BouncyCastle.Math.EC.ECFieldElement x = new Org.BouncyCastle.Math.EC.FpFieldElement(curve.Q, new Org.BouncyCastle.Math.BigInteger(key_x_of_GalaxyNote5_UWPTV_SPP));
            Org.BouncyCastle.Math.EC.ECFieldElement y = new Org.BouncyCastle.Math.EC.FpFieldElement(curve.Q, new Org.BouncyCastle.Math.BigInteger(key_y_of_GalaxyNote5_UWPTV_SPP));

            Org.BouncyCastle.Math.EC.ECPoint public_q = new Org.BouncyCastle.Math.EC.FpPoint(p256ECParms.Curve, x, y);

            ECPublicKeyParameters remotePublicKey = new ECPublicKeyParameters(ECDH_Algorithm, public_q, SecObjectIdentifiers.SecP256r1);

            ECPrivateKeyParameters remotePrivateKey = new ECPrivateKeyParameters(new Org.BouncyCastle.Math.BigInteger(key_d_of_GalaxyNote5_UWPTV_SPP), p256EcParameters);

            Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement iEcdhKeyAgree = new Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement();
            iEcdhKeyAgree.Init(remotePrivateKey);

            return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(remotePublicKey).GetEncoded();
        }

        /// <summary>
        /// The agreement yields the x coordinate of the shared point; any failure, such as a
        /// missing key pair or remote key, is logged and gives false without touching the stored
        /// secret.
        /// </summary>
        public bool CalculateSecret()
        {
            bool ret = false;
            try
            {
                ecdhCalculatedSecret = ecdhKeyAgree.CalculateAgreement(ecdhRemotePubKey);
                ret = true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                ret = false;
            }
            return ret;
        }

        public byte[] GetSecret()
        {
            // ToByteArray gives the minimal big-endian two's-complement form, so the length
            // varies: a top bit set adds a leading zero byte (33 bytes), leading zero bytes
            // shorten it below 32. Every derivation uses these exact bytes.
            return ecdhCalculatedSecret.ToByteArray();
        }

        /// <summary>
        /// SHA-512 over the secret bytes gives 64 bytes; bytes 0 to 31 become the device key, bytes
        /// 32 to 63 the auth key.
        /// </summary>
        public bool CreateDeviceKeyAndAuthKeyForCDF()
        {
            byte[] auth_digest = null;
            IBuffer eDeviceIdentityKey = null;
            IBuffer buffMsg = null;

            try
            {
                if(ecdhCalculatedSecret == null)
                {
                    LogManager.Instance.Write("Error : Secret is null");
                    return false;
                }

                eDeviceIdentityKey = CryptographicBuffer.CreateFromByteArray(GetSecret());

                HashAlgorithmProvider objAlgProv = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha512);
                buffMsg = objAlgProv.HashData(eDeviceIdentityKey);

                // The two 32-byte copies below need the full 64-byte digest.
                if (buffMsg.Length != objAlgProv.HashLength)
                {
                    LogManager.Instance.Write("Error : Hash failed");
                    return false;
                }

                CryptographicBuffer.CopyToByteArray(buffMsg, out auth_digest);

                Array.Copy(auth_digest, 0, deviceKey, 0, 32);
                Array.Copy(auth_digest, 32, authKey, 0, 32);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                return false;
            }

            return true;
        }

        public byte[] GetDeviceKeyForCDF()
        {
            return deviceKey;
        }

        public byte[] GetAuthKeyForCDF()
        {
            return authKey;
        }

        /// <summary>
        /// Keeps the low 32 bits of the secret, then its last six decimal digits. Example: low bits
        /// worth 4000123456 give 4000123456 mod 1000000 = 123456, so the PIN is "123456"; a value
        /// below 100000 comes out shorter, as ToString adds no padding.
        /// </summary>
        public string CreateUserPIN()
        {
            BigInteger iSecret = new BigInteger(GetSecret());

            BigInteger two32 = Org.BouncyCastle.Math.BigInteger.Two.Pow(32);
            BigInteger actualKey = iSecret.Mod(two32);

            BigInteger million = Org.BouncyCastle.Math.BigInteger.Ten.Pow(6);
            string userPIN = actualKey.Mod(million).ToString(10);
            
            return userPIN;
        }

        /// <summary>
        /// Draws 32 random bytes, stores them as the pending challenge and returns them; each call
        /// replaces the previous challenge.
        /// </summary>
        public byte[] CreateChallengeData()
        {
            byte[] randomBytes = null;

            IBuffer randomBuffer = CryptographicBuffer.GenerateRandom(32);
            CryptographicBuffer.CopyToByteArray(randomBuffer, out randomBytes);

            challengeData = randomBytes;

            return randomBytes;
        }

        /// <summary>
        /// The peer must return HMAC-SHA256 of the last challenge keyed with the secret bytes; all
        /// 32 bytes must match in order.
        /// </summary>
        public bool VerifyChallengeData(byte[] response)
        {
            byte[] hmacData = GetHMAC(GetSecret(), challengeData);

            if (hmacData.SequenceEqual(response))
                return true;

            return false;
        }

        /// <summary>
        /// Keys HMAC-SHA256 with the bytes from GetSecret and signs the stored challengeData,
        /// giving 32 bytes.
        /// </summary>
        internal byte[] GetHMAC(byte[] secret, byte[] challenge)
        {
            byte[] mac = null;

            IBuffer deviceIdentityKey = CryptographicBuffer.CreateFromByteArray(GetSecret());
            IBuffer bytesToHMAC = CryptographicBuffer.CreateFromByteArray(challengeData);

            MacAlgorithmProvider objMacProvider = MacAlgorithmProvider.OpenAlgorithm(MacAlgorithmNames.HmacSha256);
            CryptographicKey hmacKey = objMacProvider.CreateKey(deviceIdentityKey);

            IBuffer signedMac = CryptographicEngine.Sign(hmacKey, bytesToHMAC);
            CryptographicBuffer.CopyToByteArray(signedMac, out mac);

            return mac;
        }

        /// <summary>
        /// Afterwards SetRemotePubKey and CalculateSecret must run again before the secret is
        /// usable.
        /// </summary>
        internal void Reset()
        {
            ecdhPriKey = null;
            ecdhPubKey = null;
            ecdhRemotePubKey = null;
            ecdhCalculatedSecret = Org.BouncyCastle.Math.BigInteger.Zero;
            challengeData = null;
        }

        /// <summary>
        /// Makes CreateDeviceKeyAndAuthKeyForCDF stop at its null check.
        /// </summary>
        internal void SetEcdhCalculatedSecretToNull()
        {
            ecdhCalculatedSecret = null;
        }
    }
}
