/*
 * Checks that the master database described by the stored setup information can be opened, and
 * hands the configured adapter back to the caller. Execute first loads the setup and fails at once
 * with a fixed message when there is none. Otherwise an adapter of the configured master type is
 * created on the node and given the server name and credentials. It then opens the master database
 * once as a test. That database is disposed immediately, while the adapter and the database name
 * are kept in the response.
 */
using System;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Master
{
    /// <summary>
    /// Handles login to the master database.
    /// </summary>
    internal sealed class Login : ICommand
    {
        public Login.RequestInfo Request { get; }
        public Login.ResponseInfo Response { get; }
        private readonly IPlatformNode _node;

        public void Execute()
        {
            SetupInfo info = Settings.GetInfo();
            if (info == null)
            {
                Response.Success = false;
                Response.UserErrorMessage =  "Invalid setup information";
                return;
            }
            ExecuteValidated(info);
        }

        public Login(IPlatformNode node)
        {
            Request = new RequestInfo();
            Response = new ResponseInfo();
            _node = node;
        }

        private void ExecuteValidated(SetupInfo info)
        {
            AccessCredentials creds = info.MasterDbCredentials;
            IAdapter adapter = DatabaseManager.CreateAdapter(_node, info.MasterDbType);
            adapter.SetConnectionData(
                info.ServerName,
                creds.Authenticated,
                creds.User,
                creds.Password
            );
            // Only opening the database is guarded here: its exception message becomes
            // UserErrorMessage with Success false. An exception from creating or configuring the
            // adapter is not caught in this method.
            try
            {
                using (adapter.OpenDatabase(info.MasterDbName))
                {
                    // Response.Adapter is set only on success, and the test connection is closed
                    // when the using block ends, so the caller receives a configured adapter
                    // rather than an open database.
                    Response.Adapter = adapter;
                    Response.MasterName = info.MasterDbName;
                    Response.Success = true;
                }
            }
            catch (Exception e)
            {
                Response.Success = false;
                Response.UserErrorMessage = e.Message;
            }
        }

        public IResponse GetResponse() => Response;

        /// <summary>
        /// Request information.
        /// </summary>
        public sealed class RequestInfo
        {
        }

        /// <summary>
        /// Response information.
        /// </summary>
        public sealed class ResponseInfo : Front.IResponse
        {
            /// <summary>
            /// Gets if the operation was successful.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// Gets user error message, if applicable.
            /// </summary>
            public string UserErrorMessage { get; set; }

            /// <summary>
            /// Gets the adapter created.
            /// </summary>
            public IAdapter Adapter { get; set; }

            /// <summary>
            /// Gets the name of the master database.
            /// </summary>
            public string MasterName { get; set; }
        }
    }
}
