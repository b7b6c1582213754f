/*
 * Offers three separate ways to protect strings. Protect/Unprotect use Windows DPAPI bound to the
 * current user or the machine. HashPassword/CheckPassword store a PBKDF2 hash. Encrypt/Decrypt run
 * AES through CipherUtility with a key derived from a password. Each scheme puts a fresh 16-byte
 * random salt at the front of its output so the reverse operation can recover it. Text is encoded
 * as UTF-16 (Encoding.Unicode).
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Velvizo.Execution.Persistence
{
    public sealed class Crypt
    {
        public const int SaltLengthBytes = 16;            // Protect
        /// <summary>
        /// The 16 salt bytes decoded as UTF-16 give 16 / 2 = 8 chars; DecryptAES splits its input
        /// at this length.
        /// </summary>
        public const int SaltLengthUnicode = 8;

        /// <summary>
        /// This is the PBKDF2 output length; 16 salt bytes plus 20 hash bytes make the 36-byte
        /// record built in HashPassword.
        /// </summary>
        const int _pwdLength = 20;      // HashPassword/CheckPassword

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DataProtectionScope GetScope(CryptScope scope)
        {
            // Any value other than User maps to LocalMachine, so data protected under that scope
            // can be unprotected by any account on the same machine.
            if (scope == CryptScope.User)
                return DataProtectionScope.CurrentUser;
            return DataProtectionScope.LocalMachine;
        }
        /// <summary>
        /// Simple encryption with hashing based upon the DPAPI protection services,
        /// with the given scope.
        /// </summary>
        /// <param name="text">The text that must be encrypted.</param>
        /// <returns>The protected text.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Protect(string text, CryptScope scope)
        {
            byte[] clear = GetEncoding().GetBytes(text);
            byte[] salt = CreateRandomSalt();
            // The salt is passed to DPAPI as optional entropy, so Unprotect must pass exactly the
            // same 16 bytes, which it reads back from the block.
            byte[] cipher = ProtectedData.Protect(clear, salt, GetScope(scope));
            // assemble text block using version byte + salt (16 bytes) + cipher (>= 1 byte).
            byte[] result = new byte[1 + salt.Length + cipher.Length];
            // VerifyCipherBlock rejects any block whose first byte is not 1. Example: a 16-byte
            // salt and 100 cipher bytes give a 117-byte block before Base64.
            result[0] = 1; // version byte
            Buffer.BlockCopy(salt, 0, result, 1, salt.Length);
            Buffer.BlockCopy(cipher, 0, result, 1 + salt.Length, cipher.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Decrypt text that was protected/encrypted using the DPAPI protection
        /// services (<see cref="Protect"/> method), with the given scope.
        /// </summary>
        /// <param name="cipher">The encrypted text that must be decrypted.</param>
        /// <returns>The decrypted text.</returns> 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Unprotect(string cipher, CryptScope scope)
        {
            // The ArgumentNullException parameter name is taken from Translator.
            CheckNotNull(cipher, Translator.GetText(6038));
            byte[] block = Convert.FromBase64String(cipher);
            VerifyCipherBlock(block);
            byte[] salt = new byte[Crypt.SaltLengthBytes];
            // The payload is whatever follows the version byte and the salt, so its length is
            // block.Length - 17.
            byte[] data = new byte[block.Length - Crypt.SaltLengthBytes - 1];
            Buffer.BlockCopy(block, 1, salt, 0, Crypt.SaltLengthBytes);
            Buffer.BlockCopy(block, 1 + Crypt.SaltLengthBytes, data, 0, data.Length);
            // DPAPI throws CryptographicException if the scope or the salt differs from the ones
            // used by Protect.
            byte[] clear = ProtectedData.Unprotect(data, salt, GetScope(scope));
            return GetEncoding().GetString(clear);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void VerifyCipherBlock(byte[] block)
        {
            // Empty blocks and any version other than 1 are rejected before the salt is sliced
            // out.
            if (block.Length < 1 || block[0] != 1)
                throw new ArgumentException(Translator.GetText(6041 ));
        }

        /// <summary>
        /// Creates a random salt that will be used to encrypt your resource.
        /// </summary>
        /// <returns>Returns a random salt.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] CreateRandomSalt()
        {
            byte[] data = new byte[Crypt.SaltLengthBytes];
            using (RandomNumberGenerator source = new RNGCryptoServiceProvider())
            {
                // Fills the salt from a cryptographic random number generator, so each call
                // returns a different salt.
                source.GetBytes(data);
            }
            return data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Encoding GetEncoding()
        {
            return Encoding.Unicode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HashPassword(string password)
        {
            byte[] salt;
            new RNGCryptoServiceProvider().GetBytes(salt = new byte[Crypt.SaltLengthBytes]);
            // Uses 10000 iterations with the default PRF of this Rfc2898DeriveBytes constructor;
            // CheckPassword must use the same count and length.
            var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000);
            byte[] hash = pbkdf2.GetBytes(_pwdLength);
            // The record is laid out as bytes 0-15 salt and bytes 16-35 hash, then Base64-encoded.
            byte[] hashBytes = new byte[36];
            Array.Copy(salt, 0, hashBytes, 0, Crypt.SaltLengthBytes);
            Array.Copy(hash, 0, hashBytes, Crypt.SaltLengthBytes, _pwdLength);
            return Convert.ToBase64String(hashBytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckPassword(string password, string savedPasswordHash)
        {
            // Reads the salt back from the first 16 bytes and recomputes the hash with the same
            // parameters, then compares it with bytes 16-35.
            byte[] hashBytes = Convert.FromBase64String(savedPasswordHash);
            byte[] salt = new byte[Crypt.SaltLengthBytes];
            Array.Copy(hashBytes, 0, salt, 0, Crypt.SaltLengthBytes);
            var pbkdf2v = new Rfc2898DeriveBytes(password, salt, 10000);
            byte[] hash = pbkdf2v.GetBytes(_pwdLength);
            // Returns false at the first byte that differs; true means all 20 bytes match.
            for (int i = 0; i < _pwdLength; i++)
                if (hashBytes[i + Crypt.SaltLengthBytes] != hash[i])
                    return false;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckNotNull(string value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encrypt(string text, string password)
        {
            return EncryptAES(text, password);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string text, string password)
        {
            return DecryptAES(text, password);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string EncryptAES(string plainText, string password)
        {
            CheckNotNull(plainText, Translator.GetText(5942) /* text */);
            CheckNotNull(password, Translator.GetText(5948) /* password*/);
            // Turns the 16 random bytes into an 8-char string; CipherUtility converts it back to
            // bytes with Encoding.Unicode for its key derivation.
            string salt = Encoding.Unicode.GetString(CreateRandomSalt());
            string cipher = CipherUtility.Encrypt<AesManaged>(plainText, password, salt);
            // The result is 8 salt chars followed by the Base64 cipher, the format that DecryptAES
            // splits.
            return salt + cipher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DecryptAES(string fullCipher, string password)
        {
            CheckNotNull(fullCipher, Translator.GetText(5970 ) /* fullCipher*/);
            CheckNotNull(password, Translator.GetText(5948 ) /* password*/);
            CheckCipherLength(fullCipher);
            // The first 8 chars are the salt written by EncryptAES, and the rest is the Base64
            // cipher.
            string salt = fullCipher.Substring(0, Crypt.SaltLengthUnicode);
            string cipher = fullCipher.Substring(Crypt.SaltLengthUnicode);
            return CipherUtility.Decrypt<AesManaged>(cipher, password, salt);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckCipherLength(string fullCipher)
        {
            // At least one char must follow the 8-char salt, so input of 8 chars or fewer is
            // rejected.
            if (fullCipher.Length <= Crypt.SaltLengthUnicode)
                throw new ArgumentException(Translator.GetText(5986 ) /* fullcipher is not of the form salt + cipher */);
        }
    }
}
