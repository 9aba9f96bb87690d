// Stand-in for the MAC algorithms, keys and signing of Windows.Security.Cryptography.Core on the
// framework's cryptography: a key holds its key bytes and the name of the framework's HMAC.
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography.Core
{
    public static class MacAlgorithmNames
    {
        public static string HmacSha256 => "HMACSHA256";
    }

    public sealed class MacAlgorithmProvider
    {
        private readonly string algorithm;

        private MacAlgorithmProvider(string algorithm)
        {
            this.algorithm = algorithm;
        }

        public static MacAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Names are not checked here, unlike Windows, which throws on opening them; an unknown
            // name fails only in Sign, when HMAC.Create gives null.
            return new MacAlgorithmProvider(algorithm);
        }

        public CryptographicKey CreateKey(IBuffer keyMaterial)
        {
            return new CryptographicKey(algorithm, keyMaterial.ToArray());
        }
    }

    public sealed class CryptographicKey
    {
        internal CryptographicKey(string algorithm, byte[] keyMaterial)
        {
            Algorithm = algorithm;
            KeyMaterial = keyMaterial;
        }

        internal string Algorithm { get; }

        internal byte[] KeyMaterial { get; }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Sign(CryptographicKey key, IBuffer data)
        {
            using (var mac = HMAC.Create(key.Algorithm))
            {
                mac.Key = key.KeyMaterial;
                return mac.ComputeHash(data.ToArray()).AsBuffer();
            }
        }
    }
}
