// Stand-in for the hash algorithms of Windows.Security.Cryptography.Core on the framework's
// cryptography.
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Sha256 => "SHA256";

        public static string Sha512 => "SHA512";
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly string algorithm;

        private HashAlgorithmProvider(string algorithm)
        {
            this.algorithm = algorithm;
        }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Names are not checked here, unlike Windows, which throws; an unknown name fails
            // later, when HashAlgorithm.Create gives null.
            return new HashAlgorithmProvider(algorithm);
        }

        /// <summary>
        /// The length of a hash in bytes.
        /// </summary>
        public uint HashLength
        {
            get
            {
                using (var hash = HashAlgorithm.Create(algorithm))
                {
                    return (uint)hash.HashSize / 8;
                }
            }
        }

        public IBuffer HashData(IBuffer data)
        {
            using (var hash = HashAlgorithm.Create(algorithm))
            {
                return hash.ComputeHash(data.ToArray()).AsBuffer();
            }
        }
    }
}
