using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Velvizo.Execution.Persistence
{
    public sealed class CipherUtility
    {
        /// <summary>
        /// Encrypts a string using the supplied password. Recommended Minimum Password Length for encrypt/decrypt: 12 Chars
        /// </summary>
        /// <param name="value">The string that is to be encrypted.</param>
        /// <param name="password">The password with which to encrypt the value.</param>
        /// <returns>The encrypted value as a base 64 string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encrypt<T>(string value, string password, string salt) where T : SymmetricAlgorithm, new()
        {
            Rfc2898DeriveBytes password_ = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));

            SymmetricAlgorithm algorithm = new T();

            byte[] key = password_.GetBytes(algorithm.KeySize >> 3);
            byte[] iv = password_.GetBytes(algorithm.BlockSize >> 3);

            ICryptoTransform encryptor = algorithm.CreateEncryptor(key, iv);

            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(new CryptoStream(ms, encryptor, CryptoStreamMode.Write), Encoding.Unicode))
                    sw.Write(value);

                return System.Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Decrypts a string using the supplied password.
        /// </summary>
        /// <param name="text">The base 64 string that is to be decrypted.</param>
        /// <param name="password">The password with which to decrypt the value.</param>
        /// <returns>The unencrypted value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt<T>(string text, string password, string salt) where T : SymmetricAlgorithm, new()
        {
            Rfc2898DeriveBytes password_ = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));

            SymmetricAlgorithm algorithm = new T();

            byte[] key = password_.GetBytes(algorithm.KeySize >> 3);
            byte[] iv = password_.GetBytes(algorithm.BlockSize >> 3);

            ICryptoTransform decryptor = algorithm.CreateDecryptor(key, iv);

            using (StreamReader sr = new StreamReader(new CryptoStream(new MemoryStream(System.Convert.FromBase64String(text)), decryptor, CryptoStreamMode.Read), Encoding.Unicode))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
