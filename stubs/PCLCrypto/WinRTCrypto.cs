// Stand-in for PCLCrypto: hands on to System.Security.Cryptography (random bytes, AES-CBC with
// PKCS7 padding, PBKDF2 over HMAC-SHA1).
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm { AesCbcPkcs7 }

    public enum KeyDerivationAlgorithm { Pbkdf2Sha1 }

    public static class WinRTCrypto
    {
        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();
        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();
        public static KeyDerivationAlgorithmProviderFactory KeyDerivationAlgorithmProvider { get; } = new KeyDerivationAlgorithmProviderFactory();
        public static KeyDerivationParametersFactory KeyDerivationParameters { get; } = new KeyDerivationParametersFactory();
        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    public class CryptographicBuffer
    {
        public byte[] GenerateRandom(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }
    }

    public class CryptographicKey
    {
        internal CryptographicKey(byte[] material)
        {
            Material = material;
        }

        internal byte[] Material { get; }
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        /// <summary>
        /// The algorithm argument is not read: every key goes to Aes.Create, whose default mode and
        /// padding are CBC and PKCS7.
        /// </summary>
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new SymmetricKeyAlgorithmProvider();
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public CryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new CryptographicKey(keyMaterial);
    }

    public class KeyDerivationAlgorithmProviderFactory
    {
        public KeyDerivationAlgorithmProvider OpenAlgorithm(KeyDerivationAlgorithm algorithm) => new KeyDerivationAlgorithmProvider();
    }

    public class KeyDerivationAlgorithmProvider
    {
        public CryptographicKey CreateKey(byte[] keyMaterial) => new CryptographicKey(keyMaterial);
    }

    public class KeyDerivationParametersFactory
    {
        public KeyDerivationParameters BuildForPbkdf2(byte[] pbkdf2Salt, int iterationCount) => new KeyDerivationParameters(pbkdf2Salt, iterationCount);
    }

    public class KeyDerivationParameters
    {
        internal KeyDerivationParameters(byte[] salt, int iterationCount)
        {
            Salt = salt;
            IterationCount = iterationCount;
        }

        internal byte[] Salt { get; }
        internal int IterationCount { get; }
    }

    public class CryptographicEngine
    {
        public byte[] Encrypt(CryptographicKey key, byte[] data, byte[] iv)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key.Material, iv))
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        public byte[] Decrypt(CryptographicKey key, byte[] data, byte[] iv)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key.Material, iv))
                return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        // PBKDF2 with HMAC-SHA1, as Rfc2898DeriveBytes does.
        public byte[] DeriveKeyMaterial(CryptographicKey key, KeyDerivationParameters parameters, int desiredKeySize)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(key.Material, parameters.Salt, parameters.IterationCount))
                return pbkdf2.GetBytes(desiredKeySize);
        }
    }
}
