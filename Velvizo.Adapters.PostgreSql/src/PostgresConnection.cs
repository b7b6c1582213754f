/*
 * Wraps one open Npgsql connection to a named database for the adapter. The constructor opens it,
 * rejects servers below major version 9, and creates a lock table. The table metadata comes from
 * the adapter's per-database cache. At most one live transaction is tracked, and CodeBuilder
 * queries for compiled binaries, packages and the server timestamp run on this connection inside
 * that transaction when one exists. Close releases the lock table and connection, and Dispose also
 * disposes the tracked transaction.
 */
using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Npgsql;
using System.Globalization;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.PostgreSql
{
	internal sealed class PostgresConnection: IConnection, IDisposable
    {
        public const int MinVersionRequired = 9;

		/// <summary>
		/// Set to null by Close, so later commands on this instance have no connection to run on.
		/// </summary>
		private NpgsqlConnection _cnx;
        private readonly TablesInfo _tablesInfo;
		private readonly PostgresLockTable _lockTable;
        /// <summary>
        /// Last transaction handed out; it stays referenced after it ends, and its GetTransaction
        /// result decides whether a new one may start.
        /// </summary>
        private PostgresTransaction _currentTransaction;
		private readonly PostgresAdapter _parent;
        public IAdapter Parent { get { return _parent; } }
		private readonly string _name;
		private readonly string _connString;

		public string Name { get { return _name; } }
        internal string ConnectionString { get { return _connString; } }

        /// <summary>
        /// The connection is opened and version-checked before the lock table is built, so the lock
        /// table receives an instance whose connection is already open.
        /// </summary>
        internal PostgresConnection(PostgresAdapter parent, string name, string connectionString, TablesInfo tables)
        {
			_parent = parent;
			_name = name;
            _connString = connectionString;
            _cnx = new NpgsqlConnection(connectionString);
			_cnx.Open();
            CheckVersion(_cnx);
            _lockTable = new PostgresLockTable(this);
            _tablesInfo = tables;
        }

        internal static void CheckVersion(NpgsqlConnection cnx)
        {
            CheckVersion(cnx.ServerVersion);
        }

        /// <summary>
        /// Only the part before the first dot is compared; e.g. "9.3" gives 9 and passes, "10.4"
        /// gives 10 and passes, and "8.4" gives 8 and throws.
        /// </summary>
        internal static void CheckVersion(string version)
        {
            int index = version.IndexOf('.');
            version = version.Substring(0, index);

            if (int.Parse(version, CultureInfo.InvariantCulture) < 9)
            {
                throw new InvalidOperationException(
                    "Posgresql 9 or greater is required for this adapter");
            }
        }

        internal NpgsqlConnection GetConnection()
        {
            return _cnx;
        }


		/// @brief Creates a transaction
		/// @details Must be disposed by caller or will be closed on connection dispose
        public ITransaction BeginTransaction()
        {
            // A second transaction is allowed once the tracked one reports no underlying Npgsql
            // transaction; otherwise callers must end the current one first.
            if (_currentTransaction != null && _currentTransaction.GetTransaction() != null)
            {
                throw new InvalidOperationException("Currently there is a transaction, only one is supported at any given time");
            }

            _currentTransaction = new PostgresTransaction(this);
			return _currentTransaction;
        }

        public IReadOnlyDictionary<long, TablePreview> TablesPreview
        {
            get { return _tablesInfo.TablesPreview; }
        }

        /// <summary>
        /// Returns null when no transaction exists, and commands given null run outside any
        /// transaction; GrantAccess relies on this.
        /// </summary>
        public NpgsqlTransaction GetSQLTransaction()
        {
            if (_currentTransaction == null)
            {
                return null;
            }

            return _currentTransaction.GetTransaction();
        }

        /// <summary>
        /// Each part is null-checked and the connection field is cleared, so calling Close twice
        /// only closes the connection once.
        /// </summary>
        public void Close()
        {
            if (_lockTable != null)
            {
                _lockTable.Dispose();
            }

            if (_cnx != null)
            {
                _cnx.Close();
                _cnx.Dispose();
            }

            _cnx = null;
        }

        public ILockTable LockTable { get { return _lockTable; } }

        /// <summary>
        /// The connection is closed before the tracked transaction is disposed.
        /// </summary>
        public void Dispose()
        {
            Close();

            if (_currentTransaction != null)
            {
                _currentTransaction.Dispose();
            }
        }

        public ICursor CreateCursor(long tableId, int indexId, int maxRows)
        {
            CursorSpecs specs = new CursorSpecs()
            {
                TableId = tableId,
                IndexId = indexId,
                Limit = maxRows,
            };

            return new PostgresCursor(this, specs);
        }

        internal TablesInfo GetTablesInfo()
        {
            return _tablesInfo;
        }

        internal void SignalStructureChange()
        {
            _tablesInfo.SignalStructureChange();
        }

        private NpgsqlTransaction GetCurrentNpgsqlTransaction()
        {
            if (_currentTransaction == null)
            {
                return null;
            }

            return _currentTransaction.GetTransaction();
        }

        public DateTime GetCurrentTimeStamp()
        {
            CodeBuilder cb = new CodeBuilder();
            cb.GetCurrentTimeStamp();

            using (NpgsqlCommand cmd = new NpgsqlCommand(
                cb.ToString(), _cnx, GetCurrentNpgsqlTransaction()))
            {
                using (NpgsqlDataReader rdr = cmd.ExecuteReader())
                {
                    // Reads the first column of the first row and casts it to DateTime; any other
                    // type throws InvalidCastException.
                    rdr.Read();
                    return (DateTime)rdr[0];
                }
            }
        }

        public BinarySpecs ReadCompiled(long compileId)
        {
            CodeBuilder cb = new CodeBuilder();
            cb.ReadBinaries();

            using (NpgsqlCommand cmd = new NpgsqlCommand(cb.ToString(), _cnx, GetCurrentNpgsqlTransaction()))
            {
                cmd.Parameters.AddWithValue("@compileid", compileId);

                using (NpgsqlDataReader rdr = cmd.ExecuteReader())
                {
                    // A missing row throws instead of returning null, so callers must pass an
                    // identifier that exists.
                    if (!rdr.Read())
                    {
                        throw new InvalidOperationException("Failed to read binary from database");
                    }

                    // Column 0 is not read; CompiledId is taken from the argument, and columns 1
                    // to 4 map in order to type, package, name and bytecode.
                    BinarySpecs info = new BinarySpecs()
                    {
                        CompiledId = compileId,
                        CompileType = rdr.GetInt32(1),
                        PackageId = rdr.GetInt32(2),
                        CompiledName = rdr.GetString(3),
                        Bytecode = (byte[])rdr[4],
                    };

                    return info;
                }
            }
        }

        public bool FindCompiled(long packageId, string name, out long objectId)
        {
            CodeBuilder cb = new CodeBuilder();
            cb.FindObject();

            using (NpgsqlCommand cmd = new NpgsqlCommand(cb.ToString(), _cnx, GetSQLTransaction()))
            {
                cmd.Parameters.AddWithValue("@PackageId", packageId);
                cmd.Parameters.AddWithValue("@Name", name);

                using (NpgsqlDataReader rdr = cmd.ExecuteReader())
                {
                    // Uses the first row's column 0 as an Int32. With no match, the out value is 0
                    // and the method returns false.
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        objectId = rdr.GetInt32(0);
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
            get { return _tablesInfo.PackageNames; }
        }

        /// <summary>
        /// Same pattern as FindCompiled: the first matching row's column 0 as the package id, or 0
        /// and false when the name is not found.
        /// </summary>
        public bool FindPackage(string packageName, out long packageId)
        {
            CodeBuilder cb = new CodeBuilder();
            cb.FindPackage();

            using (NpgsqlCommand cmd = new NpgsqlCommand(cb.ToString(), _cnx, GetSQLTransaction()))
            {
                cmd.Parameters.AddWithValue("@Name", packageName);

                using (NpgsqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        packageId = rdr.GetInt32(0);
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

        public IReadOnlyList<BinarySpecs> ReadAllCompiled()
        {
            List<BinarySpecs> list = new List<BinarySpecs>();

            CodeBuilder cb = new CodeBuilder();
            cb.ReadAllCompiled();

            using (NpgsqlCommand cmd = new NpgsqlCommand(
                cb.ToString(), _cnx, GetCurrentNpgsqlTransaction()))
            {
                using (NpgsqlDataReader rdr = cmd.ExecuteReader())
                {
                    // With no rows, the list stays empty and an empty list is returned, not null.
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            BinarySpecs info = new BinarySpecs()
                            {
                                CompiledId = rdr.GetInt32(0),
                                CompileType = rdr.GetInt32(1),
                                PackageId = rdr.GetInt32(2),
                                CompiledName = rdr.GetString(3),
                                Bytecode = (byte[])rdr[4],
                            };

                            list.Add(info);
                        }
                    }
                }
            }

            return list;
        }

        public ITableSpecs GetTableSpecs(long tableId)
        {
            return _tablesInfo.GetTableSpecs(tableId, this);
        }

        public void GrantAccessUser(string user, string password)
        {
            // Access is granted on this connection's own database and runs under its current
            // transaction, if any; invalid credentials surface as ArgumentException from Execute.
            GrantAccess ga = new GrantAccess(user, password, Name);
            ga.Execute(this);
        }


        /// <summary>
        /// May return a transaction that has already ended, since the field is never cleared after
        /// use.
        /// </summary>
        public ITransaction GetCurrentTransaction()
        {
            return _currentTransaction;
        }
    }
}
