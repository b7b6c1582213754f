/*
 * Checks, then carries out, a request to grant a user access to a database environment reached
 * through the platform node. A caller fills Request.Environment and Request.Granted, then calls
 * Execute, which runs Validate and either opens a connection to grant the user or stores the first
 * validation error in Response. Integrated access skips the user name and password checks.
 * Non-integrated access needs a user name, adapter support for that mode, and a password that
 * passes ValidatePassword.
 */
using System;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Transport;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Transport
{
    public sealed class GrantAccess : ICommand
	{
		/// <summary>
		/// ValidatePassword rejects any password shorter than this, even one that meets every
		/// character rule.
		/// </summary>
		public const int PasswordMinLength = 8;

        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;
        private readonly IPlatformNode _node;

        public RequestInfo Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return _request; } }
        public ResponseInfo Response { [MethodImpl(MethodImplOptions.NoInlining)] get { return _response; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
         public IResponse GetResponse() { return Response; }

        /// <summary>
        /// Request and Response are created here and have no setters on this class, so a caller
        /// edits Request's parts in place before calling Execute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal GrantAccess(IPlatformNode node)
		{
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _node = node;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            string error;
            // When validation fails, the database is never touched and the message from Validate
            // is passed through unchanged.
            if (Validate(out error))
                ExecuteValidated();
            else
            {
                Response.Success = false;
                Response.UserErrorMessage = error;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool Validate(out string error)
        {
            if (!Request.Granted.Integrated && String.IsNullOrEmpty(Request.Granted.User))
            {
                error = "Please supply a user name for non-integrated access";
                return false;
            }
            if (!Request.Granted.Integrated && !Request.Environment.SupportsUserPassword(_node))
            {
                error = "This adapter does not support user name/password access mode";
                return false;
            }
            if (Request.Granted.Integrated && !Request.Environment.SupportsIntegrated(_node))
            {
                error = "This adapter does not support integrated access mode";
                return false;
            }
            // Reached only with a non-empty user name, because the first check already rejected an
            // empty one.
            if (!Request.Granted.Integrated && !ValidatePassword(Request.Granted.User, Request.Granted.Password, out error))
                return false;
            error = "";
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ValidatePassword(string user, string password, out string error)
        {
            if (String.IsNullOrEmpty(password))
            {
                error = "Please supply a temporary password for this user";
                return false;
            }
            if (password.Contains(user))
            {
                error = "The password can't contain the user credential";
                return false;
            }
            // Length is checked first, so PasswordMeetsRules is skipped for short passwords, and
            // both failures share one message.
            if (password.Length < PasswordMinLength || !PasswordMeetsRules(password))
            {
                error = "The password must at least have " + PasswordMinLength + " characters a, A and #";
                return false;
            }
            error = "";
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool PasswordMeetsRules(string password)
        {
            bool hasLower = false;
            bool hasHigher = false;
            bool hasDigit = false;
            for(int i = 0; i < password.Length; i++)
            {
                char c = password[i];
                if (c >= '0' && c <= '9')
                    hasDigit = true;
                else if (c >= 'a' && c <= 'z')
                    hasLower = true;
                else if (c >= 'A' && c <= 'Z')
                    hasHigher = true;
            }
            return hasLower && hasHigher && hasDigit;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteValidated()
        {
            // If GrantAccessUser throws, the exception leaves Execute, Success keeps its default
            // of false and the pool is not cleared.
            using (IConnection connection = Request.Environment.OpenEnvironment(_node))
                connection.GrantAccessUser(Request.Granted.User, Request.Granted.Password);
            Response.Success = true;
            // Runs only after the using block has disposed the connection used for the grant.
            Request.Environment.ClearConnectionPool(_node);
        }

        public sealed class RequestInfo
        {
            private EnvironmentRoute _environment;
            private Credentials _granted;

            public EnvironmentRoute Environment { [MethodImpl(MethodImplOptions.NoInlining)] get { return _environment; } [MethodImpl(MethodImplOptions.NoInlining)] set { _environment = value; } }
            public Credentials Granted { [MethodImpl(MethodImplOptions.NoInlining)] get { return _granted; } [MethodImpl(MethodImplOptions.NoInlining)] set { _granted = value; } }

			[MethodImpl(MethodImplOptions.NoInlining)]
            public RequestInfo()
            {
                // Both parts start non-null, so Validate can read Granted and Environment even
                // when a caller only sets their properties.
                _environment = new EnvironmentRoute();
                _granted = new Credentials();
            }
		}

        public sealed class Credentials
        {
            private bool _integrated;
            private string _user;
            private string _password;

            public bool Integrated { [MethodImpl(MethodImplOptions.NoInlining)] get { return _integrated; } [MethodImpl(MethodImplOptions.NoInlining)] set { _integrated = value; } }
            public string User { [MethodImpl(MethodImplOptions.NoInlining)] get { return _user; } [MethodImpl(MethodImplOptions.NoInlining)] set { _user = value; } }
            public string Password { [MethodImpl(MethodImplOptions.NoInlining)] get { return _password; } [MethodImpl(MethodImplOptions.NoInlining)] set { _password = value; } }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Credentials()
            {
            }
        }

        public sealed class ResponseInfo : IResponse
        {
            private bool _success;
            private string _userErrorMessage;

            public bool Success { [MethodImpl(MethodImplOptions.NoInlining)] get { return _success; } [MethodImpl(MethodImplOptions.NoInlining)] set { _success = value; } }
            public string UserErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get { return _userErrorMessage; } [MethodImpl(MethodImplOptions.NoInlining)] set { _userErrorMessage = value; } }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResponseInfo()
            {
            }
        }
    }
}
