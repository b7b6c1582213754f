/*
 * Wraps one open SQL Server connection and answers the adapter's metadata and compiled-object
 * queries. The constructor opens the connection, rejects servers whose major version is below 11,
 * and creates the lock table. Table and package metadata are delegated to the shared TablesInfo.
 * At most one SQLServerTransaction is held at a time. Each query is built with CodeBuilder and
 * enlisted in that transaction's SqlTransaction, if there is one, so it runs inside the
 * transaction. Close and Dispose release the lock table and the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Transactions;
using System.Runtime.CompilerServices;
using System.Text;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Database.Operation;
using System.Globalization;

namespace Velvizo.Adapters.SqlServer
{
    internal sealed class SQLServerConnection : IConnection
    {
        internal SQLServerConnection(SqlServerAdapter parent, string name, string connectionString, TablesInfo tables)
        {
            _parent = parent;
            _name = name;
            _cnx = new SqlConnection(connectionString);
            // Open must come before the version check, because SqlConnection.ServerVersion can
            // only be read on an open connection. A server below version 11 makes the constructor
            // throw.
            _cnx.Open();
            CheckVersion(_cnx);
            // Created after _cnx is set, so the connection reachable through this is already open.
            _lockTable = new SQLServerLockTable(this);
            _tablesInfo = tables;
        }

        public IAdapter Parent { [MethodImpl(MethodImplOptions.NoInlining)] get => _parent; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckVersion(SqlConnection cnx) {  CheckVersion(cnx.ServerVersion); }
            
        /// <summary>
        /// The major version is the text before the first dot: "10.50.1600" gives 10 and throws,
        /// while "13.00.5026" gives 13 and passes. A string with no dot makes IndexOf return -1,
        /// and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static void CheckVersion(string version)
        {
            int p = version.IndexOf('.');
            version = version.Substring(0, p);
            int r = int.Parse(version, CultureInfo.InvariantCulture);
            if (r < 11) throw new InvalidOperationException(Resources._2008NotSupported);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] internal SqlConnection GetConnection() => _cnx;

        public IReadOnlyDictionary<long, TablePreview> TablesPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tablesInfo.TablesPreview;
        }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get => _name; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITransaction BeginTransaction()
        {
            // A new transaction is refused only while the held one still reports a non-null
            // SqlTransaction. A held object whose GetTransaction returns null is replaced.
            if (_currentTransaction != null && _currentTransaction.GetTransaction() != null) 
                throw new InvalidOperationException(Resources.CurrentTransactionNotEnded);
            _currentTransaction = new SQLServerTransaction(this);
            return _currentTransaction;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlTransaction GetSQLTransaction()
        {
            // With no transaction begun this returns null, and SqlCommand then runs outside any
            // transaction. It gives the same result as GetCurrentSqlTransaction, and the query
            // methods use both.
            if (_currentTransaction == null) return null;
            return _currentTransaction.GetTransaction();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // The lock table is disposed before the connection closes. Nulling _cnx makes a second
            // Close skip the connection, and any later query receives a null connection.
            if (_lockTable != null) _lockTable.Dispose();
            if (_cnx != null) { _cnx.Close(); _cnx.Dispose(); }
            _cnx = null;
        }

        public ILockTable LockTable { [MethodImpl(MethodImplOptions.NoInlining)] get => _lockTable; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Close();
            if (_currentTransaction != null) _currentTransaction.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICursor CreateCursor(long tableId, int indexId, int maxRows)
        {
            // The cursor only stores the specs, and no SQL runs until its Open or OpenAsync.
            var specs = new CursorSpecs { TableId = tableId, IndexId = indexId, Limit = maxRows };
            return new SQLServerCursor(this, specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] internal TablesInfo GetTablesInfo() => _tablesInfo;

        [MethodImpl(MethodImplOptions.NoInlining)] internal void SignalStructureChange() => _tablesInfo.SignalStructureChange();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SqlTransaction GetCurrentSqlTransaction()
        {
            if (_currentTransaction == null) return null;
            return _currentTransaction.GetTransaction();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetCurrentTimeStamp()
        {
            CodeBuilder code = new CodeBuilder();
            code.GetCurrentTimeStamp();
            // The current SqlTransaction is passed because ADO.NET rejects a command on a
            // connection with a pending local transaction unless the command is enlisted in it.
            using (var cmd = new SqlCommand(code.ToString(), _cnx, GetCurrentSqlTransaction()))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // The result of Read is not checked, so an empty result makes reader[0] throw
                    // instead of returning a value.
                    reader.Read();
                    return (DateTime)reader[0];
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BinarySpecs ReadCompiled(long compileId)
        {
            CodeBuilder code = new CodeBuilder();
            code.ReadBinaries();
            using (var cmd = new SqlCommand(code.ToString(), _cnx, GetCurrentSqlTransaction()))
            {
                // The name must match the placeholder that CodeBuilder.ReadBinaries writes into
                // the SQL text.
                cmd.Parameters.AddWithValue("@compileId", compileId);
                using (var reader = cmd.ExecuteReader())
                {
                    // Column 0 is not read: CompiledId comes from the argument, and columns 1 to 4
                    // supply the type, package, name and bytecode.
                    if (!reader.Read()) throw new InvalidOperationException($"readCompiled : {compileId} not found");
                    return new BinarySpecs
                    {
                        CompiledId = compileId,
                        CompileType = reader.GetInt32(1),
                        PackageId = reader.GetInt32(2),
                        CompiledName = reader.GetString(3),
                        Bytecode = (byte[])reader[4]
                    };
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindCompiled(long packageId, string name, out long objectId)
        {
            CodeBuilder code = new CodeBuilder();
            code.FindObject();
            using (var cmd = new SqlCommand(code.ToString(), _cnx, GetSQLTransaction()))
            {
                cmd.Parameters.AddWithValue("@packageId", packageId);
                cmd.Parameters.AddWithValue("@name", name);
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first row is used. The id is read as Int32 and widened to long, and
                    // the out value is 0 when nothing matches.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        objectId = reader.GetInt32(0);
                        return true;
                    }
                    else
                    {
                        objectId = 0;
                        return false;
                    }
                }
            }
        }

        public IReadOnlyDictionary<long, string> PackageNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tablesInfo.PackageNames;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindPackage(string packageName, out long packageId)
        {
            CodeBuilder code = new CodeBuilder();
            code.FindPackage();
            using (var cmd = new SqlCommand(code.ToString(), _cnx, GetSQLTransaction()))
            {
                cmd.Parameters.AddWithValue("@name", packageName);
                using (var reader = cmd.ExecuteReader())
                {
                    // Works the same way as FindCompiled: only the first row is used, Int32 is
                    // widened to long, and a missing name gives false with 0.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        packageId = reader.GetInt32(0);
                        return true;
                    }
                    else
                    {
                        packageId = 0;
                        return false;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IReadOnlyList<BinarySpecs> ReadAllCompiled()
        {
            // An empty result yields an empty list, not null.
            var list = new List<BinarySpecs>();
            CodeBuilder code = new CodeBuilder();
            code.ReadAllCompiled();
            using (var cmd = new SqlCommand(code.ToString(), _cnx, GetCurrentSqlTransaction()))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var compile = new BinarySpecs
                            {
                                CompiledId = reader.GetInt32(0),
                                CompileType = reader.GetInt32(1),
                                PackageId = reader.GetInt32(2),
                                CompiledName = reader.GetString(3),
                                Bytecode = (byte[])reader[4]
                            };
                            list.Add(compile);
                        }
                    }
                }
            }
            return list;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITableSpecs GetTableSpecs(long tableId)
        {
            return _tablesInfo.GetTableSpecs(tableId, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GrantAccessUser(string user, string password)
        {
            var op = new GrantAccess(this, user, password);
            op.Execute();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITransaction GetCurrentTransaction()
        {
            return _currentTransaction;
        }

        private SqlConnection _cnx;
        private readonly TablesInfo _tablesInfo;
        private readonly SQLServerLockTable _lockTable;
        /// <summary>
        /// Only one transaction is tracked per connection, and GetCurrentTransaction may return one
        /// whose GetTransaction is already null.
        /// </summary>
        private SQLServerTransaction _currentTransaction;
        private readonly SqlServerAdapter _parent;
        private readonly string _name;
    }
}
