/*
 * Holds a session key and IV and keeps one initialized cipher per direction for the encrypt and
 * decrypt methods. The key source is split into halves: the first half becomes the key, and the IV
 * is either the second half or a separately supplied one. Initialize asks the subclass for both
 * ciphers only when the key and IV pass the length checks. Otherwise IsSessionKeyExist stays false
 * and every method returns its input unchanged.
 */
using System;
using Org.BouncyCastle.Crypto;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Security.Cipher
{
    public abstract class SessionCipher
    {
        protected readonly byte[] key;
        protected readonly byte[] iv;
        private object encryptionLock = new object();
        private object decryptionLock = new object();

        private IBufferedCipher encryptionCipher;
        private IBufferedCipher decryptionCipher;

        public bool IsSessionKeyExist { get; private set; }

        protected abstract IBufferedCipher GetEncryptionCipher();

        protected abstract IBufferedCipher GetDecryptionCipher();

        /// <summary>
        /// Both key and iv must be half the source length. For example, a 32-byte source gives a
        /// 16-byte key and needs a 16-byte IV. A null source yields a null key, which stops the
        /// check before sessionKey.Length is read.
        /// </summary>
        protected SessionCipher(byte[] sessionKey, byte[] iv)
        {
            this.key = GetKeyFromKeySource(sessionKey);
            this.iv = iv;

            if (key == null || key.Length != sessionKey.Length / 2)
            {
                LogManager.Instance.Write("No session key");
                return;
            }

            if (iv == null || iv.Length != sessionKey.Length / 2)
            {
                LogManager.Instance.Write("No IV");
                return;
            }

            Initialize();
        }

        protected SessionCipher(byte[] sessionKey)
        {
            // For a 32-byte source, bytes 0–15 become the key and bytes 16–31 the IV. For an odd
            // length such as 33, the last byte is dropped.
            this.GetKeyIvFromKeySource(sessionKey, out key, out iv);

            if (key == null || iv == null)
            {
                LogManager.Instance.Write("No session key");
                return;
            }

            Initialize();
        }

        private byte[] GetKeyFromKeySource(byte[] keySource)
        {
            if (keySource == null)
            {
                return null;
            }

            var key = new byte[keySource.Length / 2];
            Array.Copy(keySource, 0, key, 0, key.Length);

            return key;
        }

        private void GetKeyIvFromKeySource(byte[] keySource, out byte[] key, out byte[] iv)
        {
            if (keySource == null)
            {
                key = null;
                iv = null;
                return;
            }

            key = new byte[keySource.Length / 2];
            iv = new byte[keySource.Length / 2];

            Array.Copy(keySource, 0, key, 0, key.Length);
            Array.Copy(keySource, key.Length, iv, 0, iv.Length);
        }

        private void Initialize()
        {
            IsSessionKeyExist = true;

            encryptionCipher = GetEncryptionCipher();
            decryptionCipher = GetDecryptionCipher();
        }

        public byte[] EncryptData(byte[] data)
        {
            byte[] encrypted = null;

            // Each direction has its own lock because each cipher instance carries running state.
            // Encryption and decryption can therefore overlap, while calls in the same direction
            // run one at a time.
            lock (encryptionLock)
            {
                encrypted = (data != null && encryptionCipher != null) ? encryptionCipher.DoFinal(data) : data;
            }

            return encrypted;
        }

        public byte[] EncryptPartialData(byte[] data)
        {
            byte[] encrypted = null;

            lock (encryptionLock)
            {
                // ProcessBytes keeps the cipher's running state, so the next call continues the
                // same stream, whereas DoFinal completes the operation.
                encrypted = (data != null && encryptionCipher != null) ? encryptionCipher.ProcessBytes(data) : data;
            }

            return encrypted;
        }

        public byte[] DecryptData(byte[] data)
        {
            byte[] decrypted = null;

            lock (decryptionLock)
            {
                decrypted = (data != null && decryptionCipher != null) ? decryptionCipher.DoFinal(data) : data;
            }

            return decrypted;
        }

        public byte[] DecryptPartialData(byte[] data)
        {
            byte[] decrypted = null;

            lock (decryptionLock)
            {
                decrypted = (data != null && decryptionCipher != null) ? decryptionCipher.ProcessBytes(data) : data;
            }

            return decrypted;
        }
    }
}
