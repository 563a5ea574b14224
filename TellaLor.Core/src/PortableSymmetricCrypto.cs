using System;
using System.Text;
using TellaLor.Core;
using PCLCrypto;

namespace TellaLor.Core
{
    /// <summary>
    /// Password-based AES-CBC with PKCS7 padding; the output layout is | 8-byte salt | 16-byte IV |
    /// ciphertext |, and Decrypt reads exactly that layout.
    /// </summary>
    public class PortableSymmetricCrypto
    {
        public static readonly int BlockBitSize = 128;
        public static readonly int SaltBitSize = 64;
        // This constant determines the number of iterations for the password bytes generation function.  
        public static readonly int Iterations = 10000;
        public static readonly int MinPasswordLength = 12;
        // This constant is used to determine the keysize of the encryption algorithm in bits.  
        // We divide this by 8 within the code to get the equivalent number of bytes.  
        public static readonly int KeyBitSize = 256;

        private static readonly int SaltStartPosition = 0;
        /// <summary>
        /// Offsets into the combined buffer: salt at 0, IV at 64 / 8 = 8, message at 8 + 128 / 8 =
        /// 24.
        /// </summary>
        private static readonly int IVStartPosition = SaltBitSize / 8 + SaltStartPosition;
        private static readonly int MessageStartPosition = BlockBitSize / 8 + IVStartPosition;

        /**
         * passphrase is generated and saved in AppSettings with first encryption
         */
        public static String Encrypt(String message, String password)
        {
            // Whitespace-only messages are rejected here, but the byte overload accepts an empty
            // array.
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentNullException(nameof(message));

            if (string.IsNullOrWhiteSpace(password))
            {
                // A blank password falls back to the stored passphrase, or a new random one that
                // is then stored, so later decryption must pass the same stored value.
                password = AppSettings.Instance.TokenEncryptionPassphrase ?? GetRandomPhrase(Constants.PhraseLength);
                // Save the key to login storage
                AppSettings.Instance.TokenEncryptionPassphrase = password;
            }

            var encryptedMessage = Encrypt(Encoding.UTF8.GetBytes(message), password);
            return Convert.ToBase64String(encryptedMessage);
        }

        /**
         * Encrypt a string as an array of bytes into an array of encrypted bytes.  Used for "big" messages which
         * we want to garbage collect.
         */
        public static byte[] Encrypt(byte[] objectToEncryptBytes, string password)
        {
            // Check Arguments //  
            if (objectToEncryptBytes == null)
                throw new ArgumentNullException("message");
            // This overload has no passphrase fallback; only the string overload supplies one.
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException(nameof(password));

            // Generate the Salt and Password Bytes needed //  
            var passwordBytes = Encoding.UTF8.GetBytes(password);

            // This value should be SaltBitSize 64bit/8 = 8 bytes 
            var saltBytes = WinRTCrypto.CryptographicBuffer.GenerateRandom(SaltBitSize / 8);
            // A fresh random salt per call gives a different key, and so different output, each
            // time even for the same password and message.
            var secretKeyBytes = GetKeyMaterial(passwordBytes, saltBytes);

            // Generate the IV Bytes //  
            var ivBytes = WinRTCrypto.CryptographicBuffer.GenerateRandom(BlockBitSize / 8);

            // Create uninitialized AES encryption object //  
            var symmetricAlgorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            // String Message to byte array, byte array from AES encryptor
            var encryptedBytes = WinRTCrypto.CryptographicEngine.Encrypt(
                    symmetricAlgorithm.CreateSymmetricKey(secretKeyBytes),
                    objectToEncryptBytes, ivBytes);

            // Create new byte array that should have the following format:
            // | 64 bit salt | BlockBitSize IV | ENCRYPTIONBYTESLENGTH encryptedMessage byte| 
            var encryptedBytesWithSaltAndIV = new byte[encryptedBytes.Length + SaltBitSize / 8 + BlockBitSize / 8];
            // These copies fix the on-disk format; reordering them breaks decryption of anything
            // already stored.
            Array.Copy(saltBytes, 0, encryptedBytesWithSaltAndIV, SaltStartPosition, SaltBitSize / 8);
            Array.Copy(ivBytes, 0, encryptedBytesWithSaltAndIV, IVStartPosition, BlockBitSize / 8);
            Array.Copy(encryptedBytes, 0, encryptedBytesWithSaltAndIV, MessageStartPosition, encryptedBytes.Length);

            return encryptedBytesWithSaltAndIV;
        }

        public static string Decrypt(String encryptedMessage, String password)
        {
            // Check Arguments //  
            if (string.IsNullOrEmpty(encryptedMessage))
                throw new ArgumentNullException(nameof(encryptedMessage));
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException(nameof(password));


            // Input must be the Base64 produced by the string Encrypt; other text throws
            // FormatException.
            var encyptedMessageBytes = Convert.FromBase64String(encryptedMessage);
            var decryptedBytes = Decrypt(encyptedMessageBytes, password);
            return Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
        }

        public static byte[] Decrypt(byte[] encryptedMessage, string password)
        {
            // Check Arguments //  
            if (encryptedMessage == null)
                throw new ArgumentNullException(nameof(encryptedMessage));
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException(nameof(password));

            // Set up //  
            var passwordBytes = Encoding.UTF8.GetBytes(password);

            // Get the salt //  
            var saltBytes = new byte[SaltBitSize / 8];
            // This value should be 128bit/8 if configured correctly so it may be superfluous 
            var ivBytes = new byte[BlockBitSize / 8];
            // Inputs shorter than 24 bytes make these copies or the length below fail with an
            // exception.
            Array.Copy(encryptedMessage, SaltStartPosition, saltBytes, 0, SaltBitSize / 8);
            Array.Copy(encryptedMessage, IVStartPosition, ivBytes, 0, BlockBitSize / 8);

            // Get the actual encrypted body and length
            int actualEncryptedMessageLength = encryptedMessage.Length - (SaltBitSize / 8 + BlockBitSize / 8);
            var actuallEncryptedMessageBytes = new byte[actualEncryptedMessageLength];
            Array.Copy(encryptedMessage, MessageStartPosition, actuallEncryptedMessageBytes, 0, actualEncryptedMessageLength);

            var secretKeyBytes = GetKeyMaterial(passwordBytes, saltBytes);

            // initialize decrypt
            var symmetricAlgorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            // A wrong password or altered data usually surfaces as a padding exception from the
            // decryptor rather than as wrong text.
            var decryptedBytes = WinRTCrypto.CryptographicEngine.Decrypt(
                symmetricAlgorithm.CreateSymmetricKey(secretKeyBytes),
                actuallEncryptedMessageBytes, ivBytes);

            // return decrypted bytes
            return decryptedBytes;
        }


        /**
         * Create a symmetric key from a password.
         */
        public static byte[] GetKeyMaterial(byte[] passwordInBytes, byte[] salt)
        {
            // PBKDF2 with SHA-1 and 10000 iterations, producing 256 / 8 = 32 key bytes; changing
            // any of these makes existing ciphertext undecryptable.
            var pbkdf2 = WinRTCrypto.KeyDerivationAlgorithmProvider.OpenAlgorithm(KeyDerivationAlgorithm.Pbkdf2Sha1);

            var password = pbkdf2.CreateKey(passwordInBytes);
            var parameters = WinRTCrypto.KeyDerivationParameters.BuildForPbkdf2(salt, Iterations);

            return WinRTCrypto.CryptographicEngine.DeriveKeyMaterial(password, parameters, KeyBitSize / 8);
        }

        // Generate random alphabetic phrase
        // http://stackoverflow.com/questions/730268/unique-random-string-generation
        public static String GetRandomPhrase(int length)
        {
            // Lengths below 1 are rejected; 0 would otherwise return an empty phrase.
            if (length < 1)
                throw new System.ArgumentException("Cannot generate for less than 0");
            var data  = WinRTCrypto.CryptographicBuffer.GenerateRandom(length);
            for (int i = 0; i < data.Length; i++)
            {
                var y = data[i];
                // Each random byte maps to one letter: below 91 gives 'A'..'Z', otherwise
                // 'a'..'z'; e.g. byte 200 gives 200 % 26 = 18, so 's'.
                if (y < 91)
                {
                    data[i] = (byte)(data[i] % 26 + 'A');
                }
                else
                {
                    data[i] = (byte)(data[i] % 26 + 'a');
                }
            }
            return Encoding.UTF8.GetString(data, 0, data.Length);
        }
    }
}
