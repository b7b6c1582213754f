/*
 * Describes how to reach an environment's database and builds adapters and connections from that
 * description. EnvironmentRecord is loaded from the Master model's environment table, decrypting
 * the stored password with user scope, and passes all its settings to DatabaseManager in a single
 * call. EnvironmentRoute instead creates an adapter from the type alone and then sets server and
 * credentials on it, so each of its operations works on a freshly configured adapter.
 */
using Velvizo.Database.Manager;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Common;
using System;
using Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Node;
using Velvizo.Execution.Services;
using Velvizo.Execution.Persistence;

namespace Velvizo.ModelerEngine.Transport
{
	/// <summary>
	/// Data structure adding functional behavior to an EnvironmentRecord.
	/// </summary>
	public class EnvironmentRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int SolutionId { get; set; }
        public DatabaseAdapterType AdapterType { get; set; }
        public string Server { get; set; }
        public bool Integrated { get; set; }
        public string User { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Values match the column positions ReadFromMaster selects and reads, 1 to 8.
        /// </summary>
        public enum EnvironmentField : int
        {
            Id = 1,
            Name = 2,
            SolutionId = 3,
            AdapterId = 4,
            Server = 5,
            Integrated = 6,
            User = 7,
            Password = 8,
        }

        internal IAdapter GetAdapter(IPlatformNode node)
        {
            return DatabaseManager.CreateAdapter(node, AdapterType, Server, Integrated, User, Password);
        }

        /// <summary>
        /// Load an environment configuration identified in the Master model.
        /// </summary>
        internal static EnvironmentRecord ReadFromMaster(IConnection db, long environmentId)
        {
            var tableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Environment);
            // Selects columns 1 to 8 of the row whose column 1 equals environmentId;
            // CursorNextRequired is called once, so only one row is read, and Id comes from the
            // argument rather than from column 1.
            using (var cursor = db.CreateCursor(tableId, 0, 1))
            {
                string name = null, server = null, user = null, pass = null;
                int solutionId = 0, adapterId = 0;
                bool integrated = false;

                cursor.Specs.AddFieldRange(1, 8);
                cursor.Specs.AddEqualCondition(1, environmentId);
                cursor.Open();
                Common.CommonTools.CursorNextRequired(cursor, "environment", environmentId);
                cursor.Read(2, out name);
                cursor.Read(3, out solutionId);
                cursor.Read(4, out adapterId);
                cursor.Read(5, out server);
                cursor.Read(6, out integrated);
                cursor.Read(7, out user);
                cursor.Read(8, out pass);
                // Decrypted with user scope through BridgeToOS, whereas AccessCredentials uses
                // machine scope.
                pass = GetDecryptedPassword(pass);
                return new EnvironmentRecord
                {
                    Id = environmentId,
                    Name = name,
                    SolutionId = solutionId,
                    AdapterType = (DatabaseAdapterType)adapterId,
                    Server = server,
                    Integrated = integrated,
                    User = user,
                    Password = pass
                };
            }
        }
        internal static string GetDecryptedPassword(string storedPassword)
        {
            // Null or empty becomes an empty string without decrypting, so an environment with no
            // stored password loads with "" as its Password.
            if (string.IsNullOrEmpty(storedPassword))
                return "";
            return BridgeToOS.Decrypt(storedPassword);
        }
    }
}

namespace Velvizo.ModelerEngine.Transport
{
    public sealed class EnvironmentRoute
    {
        public DatabaseAdapterType AdapterType { get; set; }
        public string ServerHost { get; set; }
        public string DatabaseName { get; set; }
        public bool Integrated { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }


        /// <summary>
        /// Builds a configured adapter, then opens DatabaseName on it.
        /// </summary>
        internal IConnection OpenEnvironment(IPlatformNode node)
        {
            var adapter = GetAdapter(node);
            return adapter.OpenDatabase(DatabaseName);
        }
        internal IAdapter GetAdapter(IPlatformNode node)
        {
            // A new adapter on each call, given its server and credentials afterwards through
            // SetConnectionData.
            var adapter = CreateAdapter(node);
            adapter.SetConnectionData(ServerHost, Integrated, UserName, Password);
            return adapter;
        }
        private IAdapter CreateAdapter(IPlatformNode node)
        {
            return DatabaseManager.CreateAdapter(node, AdapterType);
        }
        /// <summary>
        /// Capability checks need only the adapter type, so no connection data is set on the
        /// adapter.
        /// </summary>
        public bool SupportsUserPassword(IPlatformNode node)
        {
            return CreateAdapter(node).Supports.SupportsUserPassword;
        }
        public bool SupportsIntegrated(IPlatformNode node)
        {
            return CreateAdapter(node).Supports.SupportsIntegrated;
        }
        /// <summary>
        /// Clears the pool for DatabaseName through an adapter carrying this route's server and
        /// credentials.
        /// </summary>
        internal void ClearConnectionPool(IPlatformNode node)
        {
            var adapter = GetAdapter(node);
            adapter.ClearConnectionPool(DatabaseName);
        }

	}
}
