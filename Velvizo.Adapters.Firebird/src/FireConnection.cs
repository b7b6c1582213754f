/*
 * Wraps one Firebird connection to a single database; it is opened in the constructor and held
 * until Close or Dispose. At most one transaction is tracked at a time. Every query here runs on
 * the wrapped connection in that transaction's FbTransaction when there is one, and with none
 * otherwise. Table structure and package names come from the TablesInfo passed in by FireAdapter,
 * which other connections to the same name may share. Compiled-object and package lookups run SQL
 * text from CodeBuilder with named parameters, and the StandardLocks built from this connection is
 * disposed on Close.
 */
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.Firebird
{
    /// <summary>Implements a wrapped FB connection</summary>
    internal sealed class FireConnection : IConnection, IDisposable
    {
        /// <summary>
        /// Set to null by Close, after which GetConnection also returns null.
        /// </summary>
        private FbConnection _cnx;
        private readonly TablesInfo _tablesInfo;
        private readonly StandardLocks _lockTable;
        /// <summary>
        /// Kept until the next BeginTransaction replaces it. A tracked FireTransaction whose
        /// GetTransaction returns null is treated as finished.
        /// </summary>
        private FireTransaction _currentTransaction;
        private readonly FireAdapter _parent;

        private readonly string name;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal FireConnection(FireAdapter parent, string name, string connectionString, TablesInfo tables)
        {
            _parent = parent;
            this.name = name;
            _cnx = new FbConnection(connectionString);
            // Opening here means a FireConnection exists only with a live connection. An open
            // failure propagates from the constructor as the driver's exception, without the
            // message rewriting FireAdapter.OpenConnection applies.
            _cnx.Open();
            _lockTable = new StandardLocks(this);
            _tablesInfo = tables;
        }

        public IAdapter Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _parent; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal FbConnection GetConnection()
        {
            return _cnx;
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return name; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal FbTransaction GetFbTransaction()
        {
            // Returns null when no transaction was begun or the tracked one reports no
            // FbTransaction.
            return _currentTransaction?.GetTransaction();
        }

        public IReadOnlyDictionary<long, TablePreview> TablesPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _tablesInfo.TablesPreview; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITransaction BeginTransaction()
        {
            // For example, the first call with nothing tracked creates a transaction. A second
            // call while that one's FbTransaction is live throws E2059. Once it reports null, a
            // new FireTransaction replaces it.
            if (_currentTransaction != null && _currentTransaction.GetTransaction() != null)
                throw new InvalidOperationException("(E2059)");
            _currentTransaction = new FireTransaction(this);
            return _currentTransaction;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // The lock table is disposed before the connection is closed. Nulling _cnx makes a
            // repeated Close skip the connection part.
            if (_lockTable != null)
                _lockTable.Dispose();
            if (_cnx != null)
            {
                _cnx.Close();
                _cnx.Dispose();
            }
            _cnx = null;
        }

        public ILockTable LockTable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _lockTable; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Close();
            // The tracked transaction is disposed only after the connection has been closed by
            // Close.
            if (_currentTransaction != null)
                _currentTransaction.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICursor CreateCursor(long tableId, int indexId, int maxRows)
        {
            // maxRows becomes the cursor's Limit, and the cursor is given this connection to read
            // through.
            var specs = new CursorSpecs() { TableId = tableId, IndexId = indexId, Limit = maxRows };
            return new FireCursor(this, specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal TablesInfo GetTablesInfo()
        {
            return _tablesInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SignalStructureChange()
        {
            // Acts on the TablesInfo instance itself, which FireAdapter may also have handed to
            // other connections opened for the same database name.
            _tablesInfo.SignalStructureChange();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private FbTransaction GetCurrentFbTransaction()
        {
            if (_currentTransaction == null)
                return null;
            return _currentTransaction.GetTransaction();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetCurrentTimeStamp()
        {
            CodeBuilder code = new CodeBuilder();
            code.GetCurrentTimeStamp();
            using (FbCommand cmd = new FbCommand(code.ToString(), _cnx, GetCurrentFbTransaction()))
            {
                // The result is read as one row whose first column is cast to DateTime. The Read
                // result is not tested, and a database null there would fail the cast.
                using (FbDataReader rs = cmd.ExecuteReader())
                {
                    rs.Read();
                    return (DateTime)rs[0];
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BinarySpecs ReadCompiled(long compileId)
        {
            CodeBuilder code = new CodeBuilder();
            code.ReadBinaries();
            using (FbCommand cmd = new FbCommand(code.ToString(), _cnx, GetCurrentFbTransaction()))
            {
                // Column 0 is not read because the id is already known; columns 1 to 4 hold type,
                // package id, name and bytecode. If no row matches, E2063 is thrown.
                cmd.Parameters.AddWithValue("@Id", compileId);
                using (FbDataReader rs = cmd.ExecuteReader())
                {
                    if (!rs.Read())
                        throw new InvalidOperationException("(E2063)");
                    var specs = new BinarySpecs()
                    {
                        CompiledId = compileId,
                        CompileType = rs.GetInt32(1),
                        PackageId = rs.GetInt32(2),
                        CompiledName = rs.GetString(3),
                        Bytecode = (byte[])rs[4]
                    };
                    return specs;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindCompiled(long packageId, string name, out long objectId)
        {
            CodeBuilder code = new CodeBuilder();
            code.FindObject();
            using (FbCommand cmd = new FbCommand(code.ToString(), _cnx, GetCurrentFbTransaction()))
            {
                cmd.Parameters.AddWithValue("@PackageId", packageId);
                cmd.Parameters.AddWithValue("@Name", name);
                using (FbDataReader rs = cmd.ExecuteReader())
                {
                    // Only the first row is used, and its id is read as a 32-bit value widened to
                    // long. When there is no row, the out value is 0 and the method returns false.
                    if (rs.Read())
                    {
                        objectId = rs.GetInt32(0);
                        return true;
                    }
                    objectId = 0;
                    return false;
                }
            }
        }

        public IReadOnlyDictionary<long, string> PackageNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _tablesInfo.PackageNames; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindPackage(string packageName, out long packageId)
        {
            CodeBuilder code = new CodeBuilder();
            code.FindPackage();
            using (FbCommand cmd = new FbCommand(code.ToString(), _cnx, GetCurrentFbTransaction()))
            {
                cmd.Parameters.AddWithValue("@Name", packageName);
                using (FbDataReader rs = cmd.ExecuteReader())
                {
                    // Same pattern as FindCompiled: the first row's 32-bit id is widened to long.
                    // With no row, the out value is 0 and the method returns false.
                    if (rs.Read())
                    {
                        packageId = rs.GetInt32(0);
                        return true;
                    }
                    packageId = 0;
                    return false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IReadOnlyList<BinarySpecs> ReadAllCompiled()
        {
            List<BinarySpecs> result = new List<BinarySpecs>();
            CodeBuilder code = new CodeBuilder();
            code.ReadAllCompiled();
            using (FbCommand cmd = new FbCommand(code.ToString(), _cnx, GetCurrentFbTransaction()))
            {
                using (FbDataReader rs = cmd.ExecuteReader())
                {
                    // Uses the same column layout as ReadCompiled, except the id comes from column
                    // 0. An empty result yields an empty list, not null.
                    while (rs.Read())
                    {
                        var specs = new BinarySpecs()
                        {
                            CompiledId = rs.GetInt32(0),
                            CompileType = rs.GetInt32(1),
                            PackageId = rs.GetInt32(2),
                            CompiledName = rs.GetString(3),
                            Bytecode = (byte[])rs[4]
                        };
                        result.Add(specs);
                    }
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITableSpecs GetTableSpecs(long tableId)
        {
            // Passes this connection so TablesInfo can build the specs against it.
            return _tablesInfo.GetTableSpecs(tableId, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GrantAccessUser(string user, string password)
        {
            // The password is not used; only the adapter's node, this database's name and the user
            // are passed to GrantAccess.
            var execute = new GrantAccess(_parent.Node, this.Name, user);
            execute.Execute();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITransaction GetCurrentTransaction()
        {
            // Returns the tracked object even after it has finished, and null before the first
            // BeginTransaction.
            return _currentTransaction;
        }
    }
}
