using System;
using System.Data.Common;
using Velvizo.Database.Interfaces;
using Npgsql;
using System.Collections.Generic;
using Velvizo.CommonUI;

namespace Velvizo.Adapters.PostgreSql
{
	/// <summary>
	/// The table cache is keyed only by database name, so it is cleared whenever the server or
	/// credentials change.
	/// </summary>
	internal sealed class PostgresAdapter: IAdapter, IAdapterSpecs
    {
		// the connection parameters

		private readonly Dictionary<string, TablesInfo> _tablesCache =
            new Dictionary<string, TablesInfo>();

		private string _user;
		private string _pwd;

		private string _server;
        public string Server { get { return _server; } set { _server = value; } }

		private readonly ICommonNode _node;

		public bool SupportsIntegrated { get { return false; } }
        public bool SupportsUserPassword { get { return true; } }
		
		public IAdapterSpecs Supports { get { return this; } }

        public bool SupportsRemoteHost { get { return true; } }
        public string Name { get { return "PostgreSQL"; } }

        public bool CanModifyFieldInPrimaryKey { get { return true; } }
        public bool SupportsDescendingPrimaryKey { get { return true; } }
        public bool CanShareConnection { get { return true; } }


		public PostgresAdapter(ICommonNode node)
        {
			_node = node;
        }

		/// @brief Sets the connection configuration
		/// @param server The server name or IP
		/// @param integrated Option to use integrated authentication
		/// @param user User name for non integrated authentication
		/// @param pwd Password for non integrated authentication
		/// @details This function has to be called before any other one
		/// @details It throws an ArgumentException if integrated is true
		public void SetConnectionData(string server, bool integrated, string user, string pwd)
        {
			if (integrated)
			{
				// PostgreSQL login here is always by user and password.
				throw new ArgumentException("Integrated credentials not supported");
			}

			Server = server;
            _user = user;
            _pwd = pwd;
            // Structure loaded with the old settings may not match the new server.
            _tablesCache.Clear();
        }

		private string GetConnectionString(string dbName)
		{
            CodeBuilder cb = new CodeBuilder();
            cb.GetConnectionString(Server, _user, _pwd, dbName);
            return cb.ToString();
		}

		// we are optimistic and rollbakcs are not done
		/// @brief Creates an empty database without any structure
		/// @param name The database name
        private void CreateBlankDatabase(NpgsqlConnection cnx, string name, string collation)
		{
            CodeBuilder cb = new CodeBuilder();
            cb.CreateBlankDatabase(name, collation);

            using (NpgsqlCommand cmd = new NpgsqlCommand(cb.ToString(), cnx))
            {
                PostgresDebug.ExecuteNonQuery(cmd);
            }
		}

        private void FormatBlankDatabase(NpgsqlConnection cnx, string name)
        {
            // The script runs inside the new database, so this connection must switch to it first.
            cnx.ChangeDatabase(name);

            CodeBuilder cb = new CodeBuilder();
            cb.FormatBlankDatabase();
            string script = cb.ToString();

            using (NpgsqlTransaction tx = cnx.BeginTransaction())
            {
                using (NpgsqlCommand cmd1 = new NpgsqlCommand(script, cnx, tx))
                {
                    PostgresDebug.ExecuteNonQuery(cmd1);
                }

                // Formatting is committed all at once; if it fails, the empty database made before
                // it is not removed.
                tx.Commit();
            }
        }

		/// @brief Opens a connection
		/// @param name The database name
		/// @details Connection shall be disposed by caller
        public IConnection OpenDatabase(string name)
		{
            string str = GetConnectionString(name);
            // Structure is loaded, and cached, before the connection is opened, so later opens of
            // the same database skip the load.
            TablesInfo info = GetTablesInfo(name, str);
            return new PostgresConnection(this, name, str, info);
		}

        private TablesInfo GetTablesInfo(string name, string connection)
        {
            TablesInfo info;

            // cache lookup
            if (_tablesCache.TryGetValue(name, out info))
            {
                return info;
            }

            // if not known
            info = CreateTablesInfo(name, connection);
            // Add throws on a duplicate name; it cannot happen here because the lookup above
            // missed.
            _tablesCache.Add(name, info);
            return info;
        }

        private TablesInfo CreateTablesInfo(string name, string connection)
        {
            TablesInfo info = new TablesInfo(this, name);

            using (NpgsqlConnection cnx = new NpgsqlConnection(connection))
            {
                cnx.Open();
                info.LoadStructure(cnx);
            }

            return info;
        }

		/// @brief Drops an existing database
		/// @param name The name of the database to be dropped
        public void DropDatabase(string name)
        {
            // Pooled idle connections to the database would keep the drop or rename from running,
            // so the pool is emptied first.
            ClearPool(name);
            _tablesCache.Remove(name);
            CodeBuilder cb = new CodeBuilder();
            cb.DropDatabase(name);

            // The drop runs from the "postgres" maintenance database because a database cannot be
            // dropped while connected to it.
            using (NpgsqlConnection cnx = new NpgsqlConnection(
                GetConnectionString("postgres")))
            {
                cnx.Open();

                using (NpgsqlCommand cmd = new NpgsqlCommand(cb.ToString(), cnx))
                {
                    PostgresDebug.ExecuteNonQuery(cmd);
                }
            }
        }

        internal void SignalStructureChange(string name)
        {
            // we could rebuild the cache, instead we clear it
            _tablesCache.Remove(name);
        }

		// we use this function to unlock any existing databases
        private void ClearPool(string dbName)
        {
            using (NpgsqlConnection cnx = new NpgsqlConnection(GetConnectionString(dbName)))
            {
                NpgsqlConnection.ClearPool(cnx);
            }
        }

        public bool CheckDatabase(string name)
        {
            // Template databases are excluded, so a name used only by a template reports as not
            // found.
            const string SQL = "select datname from pg_database where datistemplate = false and datname = @DatabaseName";

            using (NpgsqlConnection cnx = new NpgsqlConnection(
                GetConnectionString("postgres")))
            {
                cnx.Open();

                using (NpgsqlCommand cmd = new NpgsqlCommand(SQL, cnx))
                {
                    return CheckDatabaseRead(name, cmd);
                }
            }
        }

        private static bool CheckDatabaseRead(string name, NpgsqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@DatabaseName", name);

            using (NpgsqlDataReader rdr = cmd.ExecuteReader())
            {
                // True when at least one row matches; the name is passed as a parameter, not
                // spliced into the SQL.
                return rdr.HasRows;
            }
        }

		/// @brief Creates a new database
		/// @param name The name
		/// @details Throws an exception if the name is already in use
        public IConnection CreateDatabase(string name, string collation)
        {
            using (NpgsqlConnection cnx = new NpgsqlConnection(
                GetConnectionString("postgres")))
            {
                cnx.Open();
                // The version is checked before anything is created, so an old server leaves no
                // half-made database behind.
                PostgresConnection.CheckVersion(cnx);
                CreateBlankDatabase(cnx, name, collation);
                FormatBlankDatabase(cnx, name);

                // OpenDatabase opens its own connection; this one is disposed when the block ends.
                return OpenDatabase(name);
            }
        }

        public List<string> GetInstalledInstances()
        {
            InstanceFinder finder = new InstanceFinder(_node);
            return finder.Find();
        }

        public void RenameDatabase(string name, string newName)
        {
            ClearPool(name);

            using (NpgsqlConnection cnx = new NpgsqlConnection(
                GetConnectionString("postgres")))
            {
                cnx.Open();
                PostgresTools.RenameDatabase(cnx, name, newName);
            }
        }

        public void ClearConnectionPool(string dbName)
        {
            ClearPool(dbName);
        }
    }
}
