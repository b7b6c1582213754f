using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Adapter
{
    /// <summary>
    /// Represents a connection to a <i>MemoryDB</i> database.
    /// </summary>
    internal sealed class MemConnection: IConnection
    {
        private readonly IDatabaseSpecs mSpecs;
        private readonly IAdapter mAdapter;
        private readonly DataStorage mStorage;
        private readonly BinaryStorage mBinaries;
        private StandardLocks _locks;
        private MemTransaction _transaction;
        
        /// <summary>
        /// Returns DataBaseSpecs.
        /// </summary>
        public IDatabaseSpecs Specs
        { get{ return mSpecs; } }
        
        /// <summary>
        /// Returns adapter.
        /// </summary>
        public IAdapter Parent
        { get{ return mAdapter; } }

        /// <summary>
        /// Provides access to the in-memory data storage of the connected database.
        /// </summary>
        public DataStorage Storage
        { get{ return mStorage; } }
        
        /// <summary>
        /// Provides access to the in-memory binary storage of the connected database.
        /// </summary>
        public BinaryStorage Binaries
        { get{ return mBinaries; } }
        
        /// <summary>
        /// Constructs an instance of the object.
        /// </summary>
        public MemConnection(IAdapter parent, DataStorage storage)
        {
            // The binaries and specs are cached from the storage once, so the connection keeps
            // returning these same objects for its whole life.
            this.mAdapter = parent;
            this.mStorage = storage;
            this.mBinaries = storage.Binaries;
            this.mSpecs = storage.Specs;
            // Each connection owns its own lock table; Dispose releases it.
            this._locks = new StandardLocks(this);
        }
        
        /// <summary>Gets the name of the connected database.</summary>
        public string Name
        { get{ return Specs.Name; } }
        
        /// <summary>Gets the lock table used by the transactions.</summary>
        public ILockTable LockTable
        { get{ return _locks; } }

        /// <summary>Gets the collection of package names indexed by its 64 bit integer identifier.</summary>
        public IReadOnlyDictionary<long, string> PackageNames
        {
            // A new dictionary is built on every read, so callers get a snapshot and changes to it
            // never reach the specs. Add throws if two packages share an identifier.
            get
            {
                var result = new Dictionary<long, string>();
                foreach (var pkg in Specs.Packages.Values)
                {
                    result.Add(pkg.PackageId, pkg.PackageName);
                }
                return result;
            }
        }
        
        /// <summary>Gets the collection of table previews indexed by its 64 bit integer identifier.</summary>
        public IReadOnlyDictionary<long, TablePreview> TablesPreview
        { get { return Storage.TablesPreview; } }

        /// <summary>
        /// Closes the active transaction.
        /// </summary>
        public void CloseTransaction()
        { _transaction = null; }
        
        /// <summary>
        /// Begins a new database transaction.
        /// </summary>
        public ITransaction BeginTransaction()
        {
            // Only one transaction may be active per connection; CloseTransaction or Dispose must
            // clear it before another can begin.
            if (_transaction != null) throw new MemoryDbException("transaction is running");
            // The connection keeps this transaction so GetCurrentTransaction can return it until
            // it is closed.
            _transaction = new MemTransaction(this);
            return _transaction;
        }

        /// <summary>
        /// Destroys this instance and closes the connections.
        /// </summary>
        public void Close()
        { Dispose(); }
        
        /// <summary>
        /// Creates a cursor running over a single table and view pair.
        /// </summary>
        public ICursor CreateCursor(long tableId, int indexId, int maxRows)
        {
            // Every cursor starts from a fresh cursor object; Open must be called before rows are
            // read.
            return new MemCursor(this, tableId, indexId, maxRows);
        }
        
        /// <summary>Releases the locks and the active transaction held by the connection.</summary>
        public void Dispose()
        {
            // Locks are released before the transaction is disposed, and each field is cleared so
            // a second Dispose or Close is a no-op.
            if (_locks != null)
            {
                _locks.Dispose();
                _locks = null;
            }
            if (_transaction != null)
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        /// <summary>
        /// Tries finds the compiled object data.
        /// </summary>
        public bool FindCompiled(long packageId, string name, out long objectId)
        {
            return Binaries.FindCompiled(packageId, name, out objectId);
        }

        /// <summary>
        /// Trys to finds the identifier from a package.
        /// </summary>
        public bool FindPackage(string packageName, out long packageId)
        { return Storage.FindPackage(packageName, out packageId); }

        /// <summary>Get current timestamp in UTC format.</summary>
        public DateTime GetCurrentTimeStamp()
        {
            // The value comes from the shared generator rather than the system clock directly.
            return TimestampGenerator.Generate();
        }

        ///<summary>Returns table specifications for the given tableId.</summary>
        public ITableSpecs GetTableSpecs(long tableId)
        {
            // GetTable is used with no existence check, so an unknown table identifier fails
            // inside the storage lookup.
            return Storage.GetTable(tableId).Specs;
        }

        /// <summary>
        /// Registers the specified user.
        /// </summary>
        public void GrantAccessUser(string user, string password)
        {
            // do nothing
        }
        
        /// <summary>
        /// Reads all compiled objects from the database.
        /// </summary>
        public IReadOnlyList<BinarySpecs> ReadAllCompiled()
        {
            return Binaries.ReadAllCompiled();
        }
        
        /// <summary>Reads a compiled object from the database.</summary>
        public BinarySpecs ReadCompiled(long compileId)
        {
            // A missing compiled object is reported as an exception here, unlike FindCompiled,
            // which returns false.
            if (Binaries.TryGetCompiled(compileId, out var result)) {
                return result;
            }
            throw new MemoryDbException("binary record not found");
        }
        
        /// <summary>
        /// Gets the opened (active) transaction.
        /// </summary>
        /// <returns>A <see cref="ITransaction"/> instance on which the consumer can execute statements.</returns>
        public ITransaction GetCurrentTransaction()
        { return _transaction; }
    }
}
