/*
 * Wraps one read-committed Firebird transaction, opened on its FireConnection as soon as this
 * object is constructed, and runs table, package and compiled-code changes inside it. Each
 * operation gets a fresh CodeBuilder for its statements. After they run, the TablesInfo caches of
 * names and specs are updated to match, and structure changes are signalled to the parent
 * connection. FireTable objects are created once per table id and kept in _tables for the life of
 * the transaction. Commit or Rollback ends the transaction, and Dispose rolls back one that was
 * never ended.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.Firebird
{
  // Represents a Transaction on Firebird Database
  internal sealed class FireTransaction : ITransaction, IDisposable
  {
    private readonly FireConnection                     _parent;
    private readonly TablesInfo                         _tablesInfo;
    /// <summary>
    /// Holds one FireTable per table id opened or created in this transaction; GetTable returns the
    /// same instance on later calls.
    /// </summary>
    private readonly Dictionary<long, FireTable>        _tables;
    private          FbTransaction                      _transaction;

    internal FireTransaction(FireConnection parent)
    {
      _tables       = new Dictionary<long, FireTable>();
      _parent       = parent;
      // Taken from the parent connection; this class edits it after each successful change.
      _tablesInfo   = parent.GetTablesInfo();
      _transaction  = _parent.GetConnection().BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
    }

    internal FbTransaction GetTransaction()
    {
      return _transaction;
    }

    public void Commit()
    {
      // After Commit or Rollback the field is null, so a second call to end the transaction throws
      // InvalidOperationException.
      if (_transaction == null)
        throw new InvalidOperationException(string.Empty);

      _transaction.Commit();
      _transaction.Dispose();
      _transaction = null;
    }

    public void Rollback()
    {
      if (_transaction == null)
        throw new InvalidOperationException(string.Empty);

      _transaction.Rollback();
      _transaction.Dispose();
      _transaction = null;
    }

    private void Execute(string cmdTxt)
    {
      using (FbCommand cmd = new FbCommand(cmdTxt, _parent.GetConnection(), _transaction))
      {
        FireDebug.ExecuteNonQuery(cmd);
      }
    }

    private void Execute(CodeBuilder builder, bool signalStructureChanges)
    {
      // The signal is sent only if the statement ran without throwing.
      Execute(builder.ToString());
      if (signalStructureChanges)
      {
        _parent.SignalStructureChange();
      }
    }

    public ITable GetTable(long tableId)
    {
      if (_tables.TryGetValue(tableId, out var table))
      {
        return table;
      }
      return OpenTable(tableId);
    }

    private ITable OpenTable(long tableId)
    {
      // The specs come from TablesInfo, which may load them from the database the first time.
      // Dictionary.Add throws if this id is already registered.
      FireTable table = new FireTable(_tablesInfo.GetTableSpecs(tableId, _parent), this);
      _tables.Add(tableId, table);
      return table;
    }

    public ITable CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
    {
      // With includeFKs false, the foreign keys are cleared from these specs so they match the
      // table the builder creates without them.
      ITableSpecs tableSpecs = GetTableSpecs(dbSpecs, tableId, includeFKs);

      // The table is created before any cache is touched, so a failed statement leaves TablesInfo
      // and _tables unchanged.
      CreatePhysicalTable(dbSpecs, tableId, includeFKs);

      StoreTableSpecs(dbSpecs, tableId, tableSpecs);

      return RegisterTable(tableId, tableSpecs);
    }

    private static ITableSpecs GetTableSpecs(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
    {
      ITableSpecs tableSpecs = dbSpecs.Tables[tableId].GetCopy();
      if (!includeFKs)
      {
        tableSpecs.ClearForeignKeys();
      }
      return tableSpecs;
    }

    private ITable RegisterTable(long tableId, ITableSpecs tableSpecs)
    {
      FireTable table = new FireTable(tableSpecs, this);
      _tables.Add(tableId, table);
      return table;
    }

    private void StoreTableSpecs(IDatabaseSpecs dbSpecs, long tableId, ITableSpecs tableSpecs)
    {
      long packageId      = tableSpecs.PackageId;
      // Fills in the package name from dbSpecs before the specs are cached.
      tableSpecs.PackageName  = dbSpecs.Packages[packageId].PackageName;
      _tablesInfo.AddTableSpecs(tableId, tableSpecs);
    }

    private void CreatePhysicalTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
    {
      CodeBuilder builder = new CodeBuilder(); 
      builder.CreateTable(dbSpecs, tableId, includeFKs);
      Execute(builder, true);
    }

    public void DropTable(long tableId)
    {
      CodeBuilder builder = new CodeBuilder(); 
      builder.DropTable(tableId);
      Execute(builder, true);
      // Cache entries are dropped only after the statement has run. The FireTable instance is also
      // forgotten, so a later GetTable cannot return it.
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
      CodeBuilder builder   = new CodeBuilder(); 
      builder.RenameTable(tableId, newName);
      Execute(builder, true);
      _tablesInfo.RenameTable(tableId, newName);
    }

    internal FbConnection GetConnection()
    {
      return _parent.GetConnection();
    }

    public void Dispose()
    {
      // Null means Commit or Rollback already ran; otherwise the unfinished transaction is rolled
      // back.
      if (_transaction != null)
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
      string      packageName   = dbSpecs.Packages[packageId].PackageName;
      builder.CreatePackageRecord(packageId, packageName);
      Execute(builder, true);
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
      CodeBuilder builder       = new CodeBuilder();
      string      oldPackageName    = _tablesInfo.PackageNames[packageId];

      builder.RenamePackageRecord(packageId, newName);

      // Every table known to TablesInfo gets a RenameTable statement with its current name, in the
      // same batch as the package record update.
      foreach (KeyValuePair<long, TablePreview> k in _tablesInfo.TablesPreview)
      {
        builder.RenameTable(k.Key, k.Value.Name);
      }

      Execute(builder, true);
      _tablesInfo.RenamePackage(packageId, newName);
    }

    /// <summary>
    /// Unlike the schema operations, this method and DeleteCompiled run without signalling a
    /// structure change. Values, including the bytecode, are bound as command parameters rather
    /// than placed in the statement text.
    /// </summary>
    public void CopyCompiled(BinarySpecs specs)
    {
      CodeBuilder builder   = new CodeBuilder();
      builder.CopyBinaries();
      using (FbCommand cmd = new FbCommand(builder.ToString(), _parent.GetConnection(), _transaction))
      {
        cmd.Parameters.AddWithValue("@id"       , specs.CompiledId);
        cmd.Parameters.AddWithValue("@cmplType" , specs.CompileType);
        cmd.Parameters.AddWithValue("@pkgId"    , specs.PackageId);
        cmd.Parameters.AddWithValue("@name"     , specs.CompiledName);
        cmd.Parameters.AddWithValue("@byteCode" , specs.Bytecode);
        FireDebug.ExecuteNonQuery(cmd);
      }
    }

    public void DeleteCompiled(long compileId)
    {
      CodeBuilder builder = new CodeBuilder();
      builder.DeleteBinaries();
      using (FbCommand cmd = new FbCommand(builder.ToString(), _parent.GetConnection(), _transaction))
      {
        cmd.Parameters.AddWithValue("@id", compileId);
        FireDebug.ExecuteNonQuery(cmd);
      }
    }
  }
}
