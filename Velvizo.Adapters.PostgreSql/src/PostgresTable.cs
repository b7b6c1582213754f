/*
 * Applies schema changes to one table inside a PostgresTransaction and keeps its in-memory
 * ITableSpecs in step. Each change clears the shared CodeBuilder and writes one statement into it.
 * FlushCommand then runs that text on the transaction's connection and signals a structure change
 * to the transaction. The specs are updated only after the statement returns, so a failing
 * statement leaves them describing the table as it was. Drops and renames look up the current name
 * by id before the builder needs it.
 */
using System.Runtime.CompilerServices;
using Npgsql;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.PostgreSql;

internal sealed class PostgresTable : ITable
{

    readonly PostgresEditor _editor;
	/// <summary>
	/// Every operation reuses this builder, so each one must Clear it first or the previous
	/// statement would be sent again.
	/// </summary>
	readonly CodeBuilder _builder;
	readonly ITableSpecs _tableSpecs;

	readonly PostgresTransaction _parent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public PostgresTable(ITableSpecs specs, PostgresTransaction tx)
	{
		_builder = new CodeBuilder();
		_tableSpecs = specs;
		// Runs after _tableSpecs is assigned, because TableSpecs reads that field to supply the
		// id.
		_editor = new PostgresEditor(this, TableSpecs.Id);
		_parent = tx;
	}

	#region ITable implementation
	public ITransaction Parent => Transaction;

    public PostgresTransaction Transaction => _parent;

    public IEditorAsync Editor => _editor;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateIndex(IIndexSpecs specs)
    {
        _builder.Clear();
        _builder.CreateIndex(TableSpecs, specs);
		FlushCommand();
        TableSpecs.AddIndexSpecs(specs);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateForeignKey(IForeignKeySpecs specs, ITableSpecs foreignTableSpecs)
	{
        _builder.Clear();
        _builder.CreateForeignKey(TableSpecs, specs, foreignTableSpecs);
        FlushCommand();
        TableSpecs.AddForeignKeySpecs(specs);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateField(IFieldSpecs specs)
    {
        _builder.Clear();
        _builder.CreateField(TableSpecs, specs);
        FlushCommand();
        TableSpecs.AddFieldSpecs(specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreatePrimaryKey(IPrimaryKeySpecs specs)
	{
        _builder.Clear();
        _builder.CreatePrimaryKey(TableSpecs, specs);
        FlushCommand();
		TableSpecs.PrimaryKey = specs;
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropPrimaryKey()
	{
        _builder.Clear();
        _builder.DropPrimaryKey(TableSpecs);
        FlushCommand();
        TableSpecs.PrimaryKey = null;
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropIndex(int id)
	{
        _builder.Clear();
        _builder.DropIndex(
			TableSpecs.Id, id,
			TableSpecs.Indexes[id].Name
		);
        FlushCommand();
		TableSpecs.RemoveIndexSpecs(id);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropForeignKey(int id)
	{
        _builder.Clear();
        _builder.DropForeignKey(
            TableSpecs.Id, id, TableSpecs.FullName,
            TableSpecs.ForeignKeys[id].Name
        );
        FlushCommand();
        TableSpecs.RemoveForeignKeySpecs(id);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropField(int id)
	{
        _builder.Clear();
        _builder.DropField(
			TableSpecs.Id, id, TableSpecs.FullName,
			TableSpecs.Fields[id].Name
		);
        FlushCommand();
		TableSpecs.RemoveFieldSpecs(id);
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenameIndex(int id, string newName)
	{
        _builder.Clear();
        _builder.RenameIndex(
			TableSpecs.Id, id, TableSpecs.Indexes[id].Name, newName
		);
        FlushCommand();
		// The stored name changes in place, so later drops and renames of this index pass the new
		// name to the builder.
		TableSpecs.Indexes[id].Name = newName;
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenameForeignKey(int id, string newConstraint)
    {
        _builder.Clear();
        _builder.RenameForeignKey(
            TableSpecs.Id, id, TableSpecs.FullName,
            TableSpecs.ForeignKeys[id].Name,
            newConstraint
        );
        FlushCommand();
        TableSpecs.ForeignKeys[id].Name = newConstraint;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyField(IFieldSpecs fieldSpecs)
	{
        _builder.Clear();
        // The old specs are read before anything changes, so the builder receives both the
        // previous and the new definition. The entry is then replaced by removing and re-adding it
        // under the same id.
        var oldSpecs = TableSpecs.Fields[fieldSpecs.Id];
        _builder.ModifyField(TableSpecs.Id, TableSpecs.FullName, fieldSpecs, oldSpecs);
        FlushCommand();
        TableSpecs.RemoveFieldSpecs(fieldSpecs.Id);
        TableSpecs.AddFieldSpecs(fieldSpecs);
	}
    #endregion

    public ITableSpecs TableSpecs => _tableSpecs;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void FlushCommand()
	{
		// Each flush creates and disposes its own command, bound to the transaction's connection
		// and current transaction.
		using var cmd = GetCommand();
		PostgresDebug.ExecuteNonQuery(cmd);
		// The change is signalled only after execution, so a statement that throws reports no
		// change.
		Transaction.SignalStructureChanges();
	}

    [MethodImpl(MethodImplOptions.NoInlining)]
    NpgsqlCommand GetCommand() => new(_builder.ToString(), Transaction.GetConnection(), Transaction.GetTransaction());
}
