/*
 * Adapter for SQL Server. It holds the server address and credentials, builds connection strings
 * through CodeBuilder, and creates, opens, checks, renames and drops databases. Administrative
 * work runs on a connection to the master database. A cache keyed by database name keeps the
 * TablesInfo loaded from each database's structure. The cache is emptied when connection data
 * changes, and an entry is removed on drop or on a signalled structure change. OpenDatabase hands
 * the cached info to each new SQLServerConnection.
 */
using Velvizo.CommonUI;
using Velvizo.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Velvizo.Adapters.SqlServer
  {
  internal sealed class SqlServerAdapter : IAdapter, IAdapterSpecs
    {
    public const string DbMaster = "master";
    public const string DefaultInstanceName = "MSSQLSERVER";
    /// <summary>
    /// Filled lazily by GetTablesInfo, so each database's structure is loaded at most once until
    /// its entry is removed.
    /// </summary>
    private readonly Dictionary<string, TablesInfo> _tablesCache;
    private string _user, _pwd;
    private bool _integrated;
    private readonly ICommonNode _node;

    public string Server { get; set; }
    public bool SupportsIntegrated => true;
    public bool SupportsUserPassword => true;
    public IAdapterSpecs Supports => this;
    public bool SupportsRemoteHost => true;
    public string Name => "SQLServer";
    public bool CanModifyFieldInPrimaryKey => false;
    public bool SupportsDescendingPrimaryKey => true;
    public bool CanShareConnection => true;

    public SqlServerAdapter(ICommonNode node)
      {
      _tablesCache = new Dictionary<string, TablesInfo>();

      _node = node;
      }

    /// <summary>
    /// Clears the cache because the entries were loaded with the previous server and credentials.
    /// </summary>
    public void SetConnectionData(string server, bool integrated, string user, string pwd)
      {
      Server = server;
      _integrated = integrated;
      _user = user;
      _pwd = pwd;
      _tablesCache.Clear();
      }

    private string GetConnectionString(string dbName)
      {
      CodeBuilder cb = new CodeBuilder();
      cb.GetConnectionString(Server, _integrated, _user, _pwd, dbName);
      return cb.ToString();
      }

    private void CreateBlankDatabase(SqlConnection cnx, string name, string collation)
      {
      CodeBuilder cb = new CodeBuilder();
      cb.CreateBlankDatabase(name, collation);

      using (SqlCommand cmd = new SqlCommand(cb.ToString(), cnx))
        SQLDebug.ExecuteNonQuery(cmd);
      }

    /// <summary>
    /// Switches the open master connection to the new database before formatting. If the script
    /// throws, Commit is skipped and disposing the transaction rolls it back.
    /// </summary>
    private void FormatBlankDatabase(SqlConnection cnx, string name)
      {
      cnx.ChangeDatabase(name);

      CodeBuilder cb = new CodeBuilder();
      cb.FormatBlankDatabase(name);

      using (SqlTransaction trn = cnx.BeginTransaction())
        {
        using (SqlCommand cmd = new SqlCommand(cb.ToString(), cnx, trn))
          SQLDebug.ExecuteNonQuery(cmd);

        trn.Commit();
        }
      }

    public IConnection OpenDatabase(string name)
      {
      string connection = GetConnectionString(name);
      TablesInfo info = GetTablesInfo(name, connection);

      return new SQLServerConnection(this, name, connection, info);
      }

    /// <summary>
    /// On a miss, the structure is loaded over its own short-lived connection and then stored, so
    /// later opens skip the load.
    /// </summary>
    private TablesInfo GetTablesInfo(string name, string connection)
      {
      if (_tablesCache.TryGetValue(name, out TablesInfo info))
        return info;

      info = CreateTablesInfo(name, connection);
      _tablesCache.Add(name, info);

      return info;
      }

    private TablesInfo CreateTablesInfo(string name, string connection)
      {
      TablesInfo info = new TablesInfo(this, name);

      using (SqlConnection cnx = new SqlConnection(connection))
        {
        cnx.Open();
        info.LoadStructure(cnx);
        }

      return info;
      }

    /// <summary>
    /// Clears the pool and the cache entry first, then runs the drop from master so the command is
    /// not issued from inside the target database.
    /// </summary>
    public void DropDatabase(string name)
      {
      ClearPool(name);
      _tablesCache.Remove(name);

      CodeBuilder cb = new CodeBuilder();
      cb.DropDatabase(name);

      using (SqlConnection cnx = new SqlConnection(GetConnectionString(DbMaster)))
        {
        cnx.Open();

        using (SqlCommand cmd = new SqlCommand(cb.ToString(), cnx))
          SQLDebug.ExecuteNonQuery(cmd);
        }
      }

    /// <summary>
    /// The next OpenDatabase for this name reloads the structure.
    /// </summary>
    internal void SignalStructureChange(string name)
      {
      _tablesCache.Remove(name);
      }

    /// <summary>
    /// The connection is never opened; it only identifies the pool by its connection string.
    /// </summary>
    private void ClearPool(string dbName)
      {
      using (SqlConnection cnx = new SqlConnection(GetConnectionString(dbName)))
        SqlConnection.ClearPool(cnx);
      }

    /// <summary>
    /// Uses a parameterized lookup in sys.databases on master and returns true when any row
    /// matches.
    /// </summary>
    public bool CheckDatabase(string name)
      {
      bool result = false;
      string cmd_text = "SELECT * FROM sys.databases where name = @name";

      using (SqlConnection cnx = new SqlConnection(GetConnectionString(DbMaster)))
        {
        cnx.Open();

        using (SqlCommand cmd = new SqlCommand(cmd_text, cnx))
          {
          result = CheckDatabaseRead(name, cmd);
          }
        }
      return result;
      }

    private static bool CheckDatabaseRead(string name, SqlCommand cmd)
      {
      cmd.Parameters.AddWithValue("@name", name);

      bool result;

      using (SqlDataReader read = cmd.ExecuteReader())
        result = read.HasRows;

      return result;
      }

    /// <summary>
    /// Checks the server version, creates and formats the database on one master connection, then
    /// opens it through OpenDatabase with a connection string for the new database.
    /// </summary>
    public IConnection CreateDatabase(string name, string collation)
      {
      using (SqlConnection cnx = new SqlConnection(GetConnectionString(DbMaster)))
        {
        cnx.Open();
        SQLServerConnection.CheckVersion(cnx);

        CreateBlankDatabase(cnx, name, collation);

        FormatBlankDatabase(cnx, name);

        return OpenDatabase(name);
        }
      }

    /// <summary>
    /// Returns an empty list when the node has no registry.
    /// </summary>
    public List<string> GetInstalledInstances()
      {
      List<string> list = new List<string>();

      if (_node.HasRegistry)
        {
        LoadFromRegistry(list);
        }

      return list;
      }

    private void LoadFromRegistry(List<string> list)
      {
      IEnumerable<string> values = _node.GetRegistryValueNames("SQL Server");

      foreach (string v in values)
        {
        list.Add(GetAdjustedInstanceName(v));
        }
      }

    /// <summary>
    /// "SQL2005" maps to "MSSQLSERVER"; any other name, e.g. "SQLEXPRESS", becomes ".\SQLEXPRESS".
    /// </summary>
    internal static string GetAdjustedInstanceName(string name)
      {
      if (name == "SQL2005")
        {
        return DefaultInstanceName;
        }
      return @".\" + name;
      }

    /// <summary>
    /// A failed rename throws ArgumentException with the tool's message. After a successful rename,
    /// DropDatabase is called with the old name, which also clears its pool and its cache entry.
    /// </summary>
    public void RenameDatabase(string name, string newName)
      {
      ClearPool(name);

      using (SqlConnection cnx = new SqlConnection(GetConnectionString(DbMaster)))
        {
        cnx.Open();

        if (!SQLTools.RenameDatabase(cnx, name, newName, out string message))
          throw new ArgumentException(message);

        DropDatabase(name);
        }
      }

    public void ClearConnectionPool(string dbName)
      {
      ClearPool(dbName);
      }
    }
  }
