/*
 * Wraps one ReadCommitted Npgsql transaction, begun in the constructor, and applies package, table
 * and compiled-object changes through it. Each structural change builds SQL with CodeBuilder, runs
 * it with Execute on the parent connection and signals a structure change to the parent. It then
 * updates the shared TablesInfo cache, so the cache changes only after the statement returns.
 * Tables are opened or created as PostgresTable objects cached by id in _tables. Commit and
 * Rollback end the transaction and clear it, and Dispose rolls back one that is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using Npgsql;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.PostgreSql;

internal sealed class PostgresTransaction : ITransaction
{
    private NpgsqlTransaction? _transaction;

    readonly PostgresConnection _parent;
	readonly TablesInfo _tablesInfo;
	/// <summary>
	/// Holds the table objects handed out by this transaction, one per table id.
	/// </summary>
	readonly Dictionary<long, PostgresTable> _tables;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal PostgresTransaction(PostgresConnection parent)
	{
        _tables = [];
        _parent = parent;
		_tablesInfo = parent.GetTablesInfo();

		_transaction = _parent.GetConnection().BeginTransaction(IsolationLevel.ReadCommitted);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NpgsqlTransaction? GetTransaction() => _transaction;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Commit()
    {
        if (_transaction is null)
            throw new InvalidOperationException("No hay ninguna transaccción abierta, primero abra con StartTransaction");

        _transaction.Commit();
        _transaction.Dispose();
        // Clearing the field makes Dispose skip its rollback and makes a second Commit or Rollback
        // throw.
        _transaction = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Rollback()
    {
        if (_transaction is null)
            throw new InvalidOperationException("No hay ninguna transaccción abierta, primero abra con StartTransaction");

        _transaction.Rollback();
        _transaction.Dispose();
        _transaction = null;
    }

    #region Helper methods
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Execute(string cmdTxt)
	{
		// After Commit or Rollback, _transaction is null and the command is created with no
		// transaction.
		using var cmd = new NpgsqlCommand(cmdTxt, _parent.GetConnection(), _transaction);
        PostgresDebug.ExecuteNonQuery(cmd);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Execute(CodeBuilder builder, bool signalStructureChanges)
    {
        Execute(builder.ToString());
        if (signalStructureChanges)
            _parent.SignalStructureChange();
    }
    #endregion

    #region ITransaction implementation
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ITable GetTable(long tableId)
	{
		// Repeated calls for the same id return the same PostgresTable, so specs changes made
		// through it stay visible.
		if (_tables.TryGetValue(tableId, out var t))
			return t;

		return OpenTable(tableId);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    ITable OpenTable(long tableId) // abrir la tabla
	{
		var tableSpecs = _tablesInfo.GetTableSpecs(tableId, _parent);
        // Preparar el lado cliente
        var t = new PostgresTable(tableSpecs, this);
		// Dictionary.Add throws on a duplicate id, but OpenTable is only reached when the id is
		// not cached.
		_tables.Add(tableId, t);
		return t;
	}

	//--------------- CREATE TABLE 
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ITable CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
	{
		// Works on a copy of the table from the database specs, so clearing its foreign keys does
		// not alter dbSpecs.
		var tableSpecs = GetTableSpecs(dbSpecs, tableId, includeFKs);
		// The physical table is created before the specs are stored and registered, so a failing
		// CREATE leaves TablesInfo and _tables unchanged.
		CreatePhysicalTable(dbSpecs, tableId, includeFKs);
		StoreTableSpecs(dbSpecs, tableId, tableSpecs);
		return RegisterTable(tableId, tableSpecs);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    static ITableSpecs GetTableSpecs(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
	{
		var tableSpecs = dbSpecs.Tables[tableId].GetCopy();
		if (!includeFKs)
			tableSpecs.ClearForeignKeys();
		return tableSpecs;
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    ITable RegisterTable(long tableId, ITableSpecs tableSpecs)
    {
        var t = new PostgresTable(tableSpecs, this);
        _tables.Add(tableId, t);
        return t;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void StoreTableSpecs(IDatabaseSpecs dbSpecs, long tableId, ITableSpecs tableSpecs)
	{
		// Conseguir el nombre de paquete
		long pkgId = tableSpecs.PackageId;
		// Fills in the package name on the copy from dbSpecs before the copy goes into TablesInfo.
		tableSpecs.PackageName = dbSpecs.Packages[pkgId].PackageName;

		// Almacenar especificaciones
		_tablesInfo.AddTableSpecs(tableId, tableSpecs);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    void CreatePhysicalTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
	{
		var builder = new CodeBuilder();
		builder.CreateTable(dbSpecs, tableId, includeFKs);
		Execute(builder, true);
	}
	//--------------- 

  	//--------------- DROP TABLE
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropTable(long tableId)
	{
		var builder = new CodeBuilder();
		builder.DropTable(tableId, _tablesInfo.GetTableFullName(tableId));
		Execute(builder, true);
		_tablesInfo.DropTable(tableId);
		// Remove does nothing when the table was never opened in this transaction.
		_tables.Remove(tableId);
	}
    //--------------- 

    //--------------- MOVE TABLE
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveTable(long tableId, long newPackageId)
    {
        var builder = new CodeBuilder();
        // Only ids are passed to the builder, and TablesInfo records the new package after the
        // statement runs.
        builder.MoveTable(tableId, newPackageId);
        Execute(builder, true);
        _tablesInfo.MoveTable(tableId, newPackageId);
    }
    //--------------- 

    //--------------- RENAME TABLE
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenameTable(long tableId, string newName)
    {
        var builder = new CodeBuilder();
        var p = _tablesInfo.TablesPreview[tableId];
        var package = _tablesInfo.PackageNames[p.PackageId];
        // The old name joins the package and the table with '@', so package sales and table orders
        // give sales@orders.
        var oldClass = package + '@' + p.Name;

        builder.RenameTable(tableId, oldClass, newName, package);
        Execute(builder, true);
        _tablesInfo.RenameTable(tableId, newName);
    }
    //--------------- 

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NpgsqlConnection GetConnection() => _parent.GetConnection();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
	{
		// Only an open transaction is rolled back, so disposing after Commit does nothing.
		if (_transaction is not null)
			Rollback();
	}
	#endregion

    public IConnection Parent => _parent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SignalStructureChanges() => _parent.SignalStructureChange();

    //--------------- CREATE PACKAGE
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreatePackage(IDatabaseSpecs dbSpecs, long packageId)
    {
        var builder = new CodeBuilder();
        var packageName = dbSpecs.Packages[packageId].PackageName;
        builder.CreatePackageRecord(packageId, packageName);
        Execute(builder, true);
        _tablesInfo.PackageNames.Add(packageId, packageName);
    }
	//--------------- 

	//--------------- DROP PACKAGE
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropPackage(long packageId)
    {
        var builder = new CodeBuilder();
        builder.DropPackageRecord(packageId);
        Execute(builder, true);
        _tablesInfo.DropPackage(packageId);
    }
    //--------------- 

    //--------------- RENAME PACKAGE
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenamePackage(long packageId, string newName)
    {
        var builder = new CodeBuilder();
        var package = _tablesInfo.PackageNames[packageId];

        builder.RenamePackageRecord(packageId, newName);

        // Every table in the package is renamed in the same batch. Each keeps its own name and
        // takes the new package name, and its old package@table name is built from the package
        // name read before the change.
        foreach (var p in _tablesInfo.TablesPreview)
        {
            if (p.Value.PackageId != packageId)
                continue;
            var oldClass = package + '@' + p.Value.Name;
            builder.RenameTable(p.Key, oldClass, p.Value.Name, newName);
        }

        // All statements go in one command, and TablesInfo is updated only after that command
        // runs.
        Execute(builder, true);
        _tablesInfo.RenamePackage(packageId, newName);
    }
    //--------------- 
	
	//--------------- COPY COMPILED OBJECT
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyCompiled(BinarySpecs specs)
    {
        // This is not a structural change, so no signal is sent. The five values are bound by name
        // to the statement text.
        var builder = new CodeBuilder();
        builder.CopyBinaries();
        using var cmd = new NpgsqlCommand(builder.ToString(), _parent.GetConnection(), _transaction);
        _ = cmd.Parameters.AddWithValue("@Compiled_Id", specs.CompiledId);
        _ = cmd.Parameters.AddWithValue("@Compile_Type", specs.CompileType);
        _ = cmd.Parameters.AddWithValue("@Package_Id", specs.PackageId);
        _ = cmd.Parameters.AddWithValue("@Compiled_Name", specs.CompiledName);
        _ = cmd.Parameters.AddWithValue("@Data", specs.Bytecode);
        PostgresDebug.ExecuteNonQuery(cmd);
    }
    //--------------- 

	//--------------- DELETE COMPILED OBJECT
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteCompiled(long compileId)
    {
        // Deletes by compiled id alone, bound as @Compiled_Id, also without a structure signal.
        var builder = new CodeBuilder();
        builder.DeleteBinaries();
        using var cmd = new NpgsqlCommand(builder.ToString(), _parent.GetConnection(), _transaction);
        _ = cmd.Parameters.AddWithValue("@Compiled_Id", compileId);
        PostgresDebug.ExecuteNonQuery(cmd);
    }
}
