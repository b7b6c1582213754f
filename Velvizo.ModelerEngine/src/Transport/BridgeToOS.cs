using Velvizo.Execution.Persistence;

namespace Velvizo.ModelerEngine.Transport
{
    /// <summary>
    /// Defines shared cryptographic logic to be accessed at run-time.
    /// </summary>
    public static class BridgeToOS
    {
        /// <summary>
        /// Encrypt a text for the current user.
        /// </summary>
        public static string Encrypt(string text)
        {
            // Current-user scope, unlike the machine scope used by AccessCredentials.Password, so
            // text protected by one cannot be read by the other.
            return Crypt.Protect(text, CryptScope.User);
        }
        /// <summary>
        /// Decrypt a ciphertext for the current user.
        /// </summary>
        public static string Decrypt(string cipher)
        {
            return Crypt.Unprotect(cipher, CryptScope.User);
        }

        /// <summary>
        /// Hashes the given password for verification using a one-way encryption algorithm.
        /// </summary>
        public static string HashPassword(string password)
        {
            // One-way: the result cannot be turned back into the password.
            return Crypt.HashPassword(password);
        }
        /// <summary>
        /// Determines if a password, when passed in as an un-hashed plain-text password, matches a password previously hashed with the HashPassword method.
        /// </summary>
        public static bool CheckPassword(string password, string savedHash)
        {
            // Check a candidate with this method, not by hashing it again and comparing strings.
            return Crypt.CheckPassword(password, savedHash);
        }
    }
}
