using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.MemoryDB.Storage;
namespace Velvizo.MemoryDB.Adapter
{
    /// <summary>
    /// An agnostic storage adapter that resides entirely in memory,
    /// without touching the file system under any circumstance.
    /// </summary>
    internal sealed class MemAdapter: IAdapter, IAdapterSpecs
    {
        /// <summary>The name used to register an instance of this adapter type.</summary>
        public const string AdapterName = "MemoryDB";

        /// <summary>
        /// Static, so every adapter instance in the process shares one server and sees the same set
        /// of in-memory databases.
        /// </summary>
        private static DataServer _server;
        
        /// <summary>
        /// The common label for a servers network.
        /// </summary>
        public string Name
        { get{ return AdapterName; } }

        /// <summary>The specifications for this adapter.</summary>
        public IAdapterSpecs Supports
        { get{ return this; } }

        /// <summary>
        /// Specifies whether the adapter calls for the creation of the Presentation state within the same database.
        /// </summary>
        public bool SupportsIntegrated
        { get { return true; } }

        /// <summary>Supports authentication by database login or OS login.</summary>
        public bool SupportsUserPassword
        { get { return false; } }
        
        /// <summary>Supports access to databases located on other hosts.</summary>
        public bool SupportsRemoteHost
        { get { return false; } }

        /// <summary>Supports modifying fields that are part of the primary key.</summary>
        public bool CanModifyFieldInPrimaryKey
        { get { return true; } }
        
        /// <summary>Supports primary keys containing columns sorted either ascending or descending.</summary>
        public bool SupportsDescendingPrimaryKey
        { get { return true; } }

        /// <summary>
        /// The name of the database server that contains the database files.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Specifies whether a single connection object can be shared among many threads.
        /// </summary>
        public bool CanShareConnection
        { get { return false; } }
        
        /// <summary>
        /// Constructs an instance of the object.
        /// </summary>
        public MemAdapter()
        {
            // Only the first constructed adapter creates the server; later instances reuse it. The
            // check is not synchronized, so concurrent first constructions can each assign a
            // server.
            if (_server == null) { _server = new DataServer(); }
        }
        
        /// <summary>Returns <b>true</b> if the specified database exists.</summary>
        public bool CheckDatabase(string name)
        {
            // Existence is decided by the shared server alone, so a database created through one
            // adapter is visible through any other.
            return _server.HasDatabase(name);
        }
        
        /// <summary>Closes all connections encapsulated within a single pool.</summary>
        public void ClearConnectionPool(string dbName)
        {
            // do nothing
        }
        
        /// <summary>Creates a new database and returns a connection to it.</summary>
        public IConnection CreateDatabase(string name, string collation)
        {
            // The collation argument is ignored; the database is created by name only.
            var storage = _server.CreateDatabase(name);
            // The new connection wraps the storage the server just created, so callers get an open
            // connection without a separate open call.
            return new MemConnection(this, storage);
        }
        
        /// <summary>Drops the specified database.</summary>
        public void DropDatabase(string name)
        {
            _server.DropDatabase(name);
        }
        
        /// <summary>List the instances installed on the server.</summary>
        public List<string> GetInstalledInstances()
        {
            // There is always exactly one instance, named "local", since nothing is hosted
            // remotely.
            return new List<string>{ "local" };
        }
        
        /// <summary>Creates a connection to the specified database.</summary>
        public IConnection OpenDatabase(string name)
        {
            // Opening a missing database throws instead of creating it; use CreateDatabase for a
            // new one.
            if (!_server.TryGetDatabase(name, out var data)) throw new MemoryDbException("database not exists");
            return new MemConnection(this, data);
        }
        
        /// <summary>Renames an existing database.</summary>
        public void RenameDatabase(string name, string newName)
        {
            _server.RenameDatabase(name, newName);
        }
        
        /// <summary>Sets the credentials to be used on next connection.</summary>
        public void SetConnectionData(string server, bool integrated, string user, string pwd)
        {
            // Only integrated mode is accepted. The server, user and password values are ignored,
            // and nothing is stored for later connections.
            if (!integrated) throw new MemoryDbException("integrated authentication is required.");
        }
    }
}
