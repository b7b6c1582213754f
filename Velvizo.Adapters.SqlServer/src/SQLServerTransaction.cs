/*
 * Wraps one ReadCommitted SqlTransaction on the parent connection and runs table, package and
 * compiled-binary changes through it. Schema operations build SQL with a fresh CodeBuilder,
 * execute it inside the transaction, signal a structure change to the parent, and then update the
 * TablesInfo cache, so a failing command leaves the cache as it was. Opened or created tables are
 * cached per id in _tables, and GetTable returns the same SQLServerTable for a repeated id. Commit
 * or Rollback ends the transaction and nulls it; calling either afterwards throws, and Dispose
 * rolls back only if neither ran. Compiled binaries use parameterized commands that do not signal
 * structure changes.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Velvizo.Adapters.SqlServer
{
  internal sealed class SQLServerTransaction : ITransaction, IDisposable
  {
    SqlTransaction _transaction;
    readonly SQLServerConnection _parent;
    readonly TablesInfo _tablesInfo;
    readonly Dictionary<long, SQLServerTable> _tables;

    internal SQLServerTransaction(SQLServerConnection parent)
    {
      _tables = new Dictionary<long, SQLServerTable>();
      _parent = parent;
      _tablesInfo = parent.GetTablesInfo();
      _transaction = _parent.GetConnection()
                            .BeginTransaction(IsolationLevel.ReadCommitted);
    }

    internal SqlTransaction GetTransaction() => _transaction;

    public void Commit()
    {
      if (_transaction is null)
        throw new InvalidOperationException("TRANSACTION_ALREADY_COMPLETED");
      _transaction.Commit();
      _transaction.Dispose();
      // A null transaction marks completion; the guards and Dispose rely on it.
      _transaction = null;
    }

    public void Rollback()
    {
      if (_transaction is null)
        throw new InvalidOperationException("TRANSACTION_ALREADY_COMPLETED");
      _transaction.Rollback();
      _transaction.Dispose();
      _transaction = null;
    }

    void Execute(string cmdTxt)
    {
      using (SqlCommand cmd = new SqlCommand(cmdTxt, _parent.GetConnection(), _transaction))
      {
        SQLDebug.ExecuteNonQuery(cmd);
      }
    }

    void Execute(CodeBuilder builder, bool signalStructureChanges)
    {
      Execute(builder.ToString());
      if (signalStructureChanges)
      {
        _parent.SignalStructureChange();
      }
    }

    public ITable GetTable(long tableId)
    {
      // Tables already opened or created in this transaction are returned from the cache instead
      // of being rebuilt.
      if (_tables.TryGetValue(tableId, out SQLServerTable res))
        return res;
      return OpenTable(tableId);
    }

    ITable OpenTable(long tableId)
    {
      SQLServerTable res = new SQLServerTable(_tablesInfo.GetTableSpecs(tableId, _parent), this);
      _tables.Add(tableId, res);
      return res;
    }

    public ITable CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
    {
      // The specs are copied first so clearing foreign keys leaves dbSpecs untouched. Then the
      // physical table is created, the copy is stored in TablesInfo, and the table is registered.
      // If the create command throws, neither cache changes.
      ITableSpecs tableSpecs = GetTableSpecs(dbSpecs, tableId, includeFKs);
      CreatePhysicalTable(dbSpecs, tableId, includeFKs);
      StoreTableSpecs(dbSpecs, tableId, tableSpecs);
      return RegisterTable(tableId, tableSpecs);
    }

    static ITableSpecs GetTableSpecs(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
    {
      ITableSpecs res = dbSpecs.Tables[tableId].GetCopy();
      if (!includeFKs)
      {
        res.ClearForeignKeys();
      }
      return res;
    }

    ITable RegisterTable(long tableId, ITableSpecs tableSpecs)
    {
      SQLServerTable res = new SQLServerTable(tableSpecs, this);
      // Dictionary.Add throws if this id is already in _tables, for example after GetTable opened
      // it.
      _tables.Add(tableId, res);
      return res;
    }

    void StoreTableSpecs(IDatabaseSpecs dbSpecs, long tableId, ITableSpecs tableSpecs)
    {
      long packageId = tableSpecs.PackageId;
      // The package name comes from dbSpecs, looked up through the table's PackageId.
      tableSpecs.PackageName = dbSpecs.Packages[packageId].PackageName;
      _tablesInfo.AddTableSpecs(tableId, tableSpecs);
    }

    void CreatePhysicalTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
    {
      CodeBuilder builder = new CodeBuilder();
      builder.CreateTable(dbSpecs, tableId, includeFKs);
      Execute(builder, true);
    }

    public void DropTable(long tableId)
    {
      CodeBuilder builder = new CodeBuilder();
      // The full name is read before TablesInfo forgets the table.
      builder.DropTable(tableId, _tablesInfo.GetTableFullName(tableId));
      Execute(builder, true);
      _tablesInfo.DropTable(tableId);
      _tables.Remove(tableId);
    }

    public void MoveTable(long tableId, long newPackageId)
    {
      CodeBuilder builder = new CodeBuilder();
      builder.MoveTable(tableId, newPackageId);
      Execute(builder, true);
      _tablesInfo.MoveTable(tableId, newPackageId);
    }

    public void RenameTable(long tableId, string newName)
    {
      CodeBuilder builder = new CodeBuilder();
      TablePreview info = _tablesInfo.TablesPreview[tableId];
      string packageName = _tablesInfo.PackageNames[info.PackageId];
      // For example, package "Sales" and table "Orders" give the full name "Sales.Orders".
      string fullName = packageName + "." + info.Name;
      builder.RenameTable(tableId, fullName, newName, packageName);
      Execute(builder, true);
      _tablesInfo.RenameTable(tableId, newName);
    }

    internal SqlConnection GetConnection() => _parent.GetConnection();

    public void Dispose()
    {
      // Disposing an unfinished transaction rolls it back, so uncommitted changes are discarded.
      if (!(_transaction is null))
      {
        Rollback();
      }
    }

    public IConnection Parent => _parent;

    internal void SignalStructureChanges()
    {
      _parent.SignalStructureChange();
    }

    public void CreatePackage(IDatabaseSpecs dbSpecs, long packageId)
    {
      CodeBuilder builder = new CodeBuilder();
      string packageName = dbSpecs.Packages[packageId].PackageName;
      builder.CreatePackageRecord(packageId, packageName);
      Execute(builder, true);
      // PackageNames is updated only after the record was created; Add throws if the id is already
      // present.
      _tablesInfo.PackageNames.Add(packageId, packageName);
    }

    public void DropPackage(long packageId)
    {
      CodeBuilder builder = new CodeBuilder();
      builder.DropPackageRecord(packageId);
      Execute(builder, true);
      _tablesInfo.DropPackage(packageId);
    }

    public void RenamePackage(long packageId, string newName)
    {
      CodeBuilder builder = new CodeBuilder();
      // The old name is needed to build each table's current full name before the rename.
      string previousName = _tablesInfo.PackageNames[packageId];
      builder.RenamePackageRecord(packageId, newName);
      // Every cached table in this package gets a rename statement; all statements
      // run in one batch.
      foreach (KeyValuePair<long, TablePreview> res in _tablesInfo.TablesPreview)
      {
        if (res.Value.PackageId != packageId)
          continue;
        string fullName = previousName + "." + res.Value.Name;
        // For a rename from "Sales" to "Trade", table "Orders" gets old full name "Sales.Orders",
        // keeps its name "Orders" and is given package "Trade".
        builder.RenameTable(res.Key, fullName, res.Value.Name, newName);
      }
      Execute(builder, true);
      // The cache takes the new name only after the whole batch succeeded.
      _tablesInfo.RenamePackage(packageId, newName);
    }

    public void CopyCompiled(BinarySpecs specs)
    {
      CodeBuilder builder = new CodeBuilder();
      builder.CopyBinaries();
      using (SqlCommand cmd = new SqlCommand(builder.ToString(), _parent.GetConnection(), _transaction))
      {
        // The values are bound as parameters and not built into the SQL text.
        cmd.Parameters.AddWithValue("@ID", specs.CompiledId);
        cmd.Parameters.AddWithValue("@Type", specs.CompileType);
        cmd.Parameters.AddWithValue("@PackageID", specs.PackageId);
        cmd.Parameters.AddWithValue("@Name", specs.CompiledName);
        cmd.Parameters.AddWithValue("@Bytecode", specs.Bytecode);
        SQLDebug.ExecuteNonQuery(cmd);
      }
    }

    public void DeleteCompiled(long compileId)
    {
      CodeBuilder builder = new CodeBuilder();
      builder.DeleteBinaries();
      using (SqlCommand cmd = new SqlCommand(builder.ToString(), _parent.GetConnection(), _transaction))
      {
        cmd.Parameters.AddWithValue("@ID", compileId);
        SQLDebug.ExecuteNonQuery(cmd);
      }
    }
  }
}
