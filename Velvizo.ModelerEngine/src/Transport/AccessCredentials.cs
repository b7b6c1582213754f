/*
 * Holds a login for a host database, either integrated authentication or a user with a password,
 * in a data contract that keeps only the encrypted password. The Password property encrypts on set
 * and decrypts on get through ProtectedPassword with machine scope. IsEqualTo and ToString read
 * that same state, and the property attributes describe how each value shows in a property grid.
 */
using Velvizo.Execution.Persistence;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Transport
{
    /// <summary>
    /// Defines the data identifying a user to connect to host providers.
    /// </summary>
    [DataContract]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class AccessCredentials : IExtensibleDataObject
    {
        /// <summary>
        /// Returned by ToString whenever Authenticated is true, whatever User holds.
        /// </summary>
        public const string
            WindowsAuthenticationText = "Windows authentication";
        private bool _authenticated;
        private string _user;
        private string _protectedPassword;
        private ExtensionDataObject _extensionData;
        /// <summary>
        /// Determine whether the credentials use integrated authentication (when true), or database
        /// user/password credentials (when false).
        /// </summary>
        [DataMember(Name = "Authenticated", IsRequired = true)]
        [RefreshProperties(RefreshProperties.All)]
        [Description("Set to True to use Windows integrated authentication to connect to the environment's database. The default user for Windows Services is 'NT AUTHORITY\\SYSTEM'.")]
        [DisplayName("Integrated authentication")]
        public bool Authenticated
        {
            get
            {
                return _authenticated;
            }
            set
            {
                _authenticated = value;
            }
        }
        /// <summary>
        /// Get or set the user to log into the host.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [DataMember(Name = "User", IsRequired = true)]
        [Description("User login to connect to environment's database server when not using built-in authentication.")]
        public string User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }
        /// <summary>
        /// Get or set the protected password to log into the host.
        /// </summary>
        [DataMember(Name = "ProtectedPassword", IsRequired = true)]
        [Browsable(false)]
        public string ProtectedPassword
        {
            get
            {
                return _protectedPassword;
            }
            set
            {
                _protectedPassword = value;
            }
        }

        /// <summary>
        /// For WCF serialization/deserialization compatibility.
        /// </summary>
        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get => _extensionData; set => _extensionData = value; }
        /// <summary>
        /// Plaintext view over ProtectedPassword; it has no DataMember, so only the encrypted form
        /// goes into the serialized contract.
        /// </summary>
        [PasswordPropertyText(true)]
        [Description("Password to connect to environment's database when not using built-in authentication.")]
        [RefreshProperties(RefreshProperties.All)]
        public string Password
        {
            get
            {
                // Null or empty stored text yields an empty string without calling Unprotect.
                if (string.IsNullOrEmpty(ProtectedPassword))
                    return "";
                return Crypt.Unprotect(ProtectedPassword, CryptScope.Machine);
            }
            set
            {
                // Null, empty or whitespace values are stored as given, without encryption;
                // anything else is encrypted, so setting "secret" stores the output of
                // Crypt.Protect rather than "secret".
                if (string.IsNullOrWhiteSpace(value))
                    ProtectedPassword = value;
                else
                    ProtectedPassword = Crypt.Protect(value, CryptScope.Machine);
            }
        }
        /// <summary>
		/// Compare to another instance.
		/// </summary>
		public bool IsEqualTo(AccessCredentials other)
        {
            // Compares the decrypted Password rather than ProtectedPassword, so equality rests on
            // the plaintext; other must be non-null or the member access throws.
            return Authenticated == other.Authenticated && User == other.User && Password == other.Password;
        }
        public override string ToString()
        {
            // Integrated authentication takes precedence; otherwise a non-blank User gives "Login
            // as" plus the name, and no user gives an empty string.
            if (Authenticated)
                return WindowsAuthenticationText;
            if (!string.IsNullOrWhiteSpace(User))
                return "Login as " + User;
            return "";
        }
    }
}
