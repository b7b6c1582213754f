/*
 * Applies schema changes to one table inside a SQLServerTransaction and keeps its ITableSpecs in
 * step. Each change method clears the shared CodeBuilder, writes the statement, runs it through
 * FlushCommand on the transaction's connection and SqlTransaction, and only then updates the
 * specs. If the command throws, the specs keep their old state. FlushCommand signals a structure
 * change to the transaction after each successful run. Because one builder is reused by every
 * method, calls on the same instance must not overlap.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using System.Data.SqlClient;

namespace Velvizo.Adapters.SqlServer
{
  internal sealed class SQLServerTable : ITable
  {
    readonly SQLServerEditor _editor;
    readonly CodeBuilder _builder;
    readonly SQLServerTransaction _transaction;
    readonly ITableSpecs _tableSpecs;

    public SQLServerTable(ITableSpecs specs, SQLServerTransaction tx)
    {
      _builder = new CodeBuilder();
      _tableSpecs = specs;
      // _tableSpecs is assigned first, so TableSpecs.Id is available here.
      _editor = new SQLServerEditor(this, TableSpecs.Id);
      _transaction = tx;
    }

    public ITransaction Parent => Transaction;

    public SQLServerTransaction Transaction => _transaction;

    public IEditorAsync Editor => _editor;

    public void CreateIndex(IIndexSpecs specs)
    {
      // The builder is a reused field; without clearing it, statements from the previous call
      // would run again.
      _builder.Clear();
      _builder.CreateIndex(TableSpecs, specs);
      FlushCommand();
      TableSpecs.AddIndexSpecs(specs);
    }

    public void CreateForeignKey(IForeignKeySpecs specs, ITableSpecs foreignTableSpecs)
    {
      _builder.Clear();
      _builder.CreateForeignKey(TableSpecs, specs, foreignTableSpecs);
      FlushCommand();
      TableSpecs.AddForeignKeySpecs(specs);
    }

    public void CreateField(IFieldSpecs specs)
    {
      _builder.Clear();
      _builder.CreateField(TableSpecs, specs);
      FlushCommand();
      TableSpecs.AddFieldSpecs(specs);
    }

    public void CreatePrimaryKey(IPrimaryKeySpecs specs)
    {
      _builder.Clear();
      _builder.CreatePrimaryKey(TableSpecs, specs);
      FlushCommand();
      TableSpecs.PrimaryKey = specs;
    }

    public void DropPrimaryKey()
    {
      _builder.Clear();
      _builder.DropPrimaryKey(TableSpecs);
      FlushCommand();
      TableSpecs.PrimaryKey = null;
    }

    public void DropIndex(int id)
    {
      _builder.Clear();
      // The index name is read from the specs before RemoveIndexSpecs drops that entry, since the
      // builder needs the current name.
      _builder.DropIndex(TableSpecs.Id, id, TableSpecs.FullName, TableSpecs.Indexes[id].Name);
      FlushCommand();
      TableSpecs.RemoveIndexSpecs(id);
    }

    public void DropForeignKey(int id)
    {
      _builder.Clear();
      _builder.DropForeignKey(TableSpecs.Id, id, TableSpecs.FullName, TableSpecs.ForeignKeys[id].Name);
      FlushCommand();
      TableSpecs.RemoveForeignKeySpecs(id);
    }

    public void DropField(int id)
    {
      _builder.Clear();
      _builder.DropField(TableSpecs.Id, id, TableSpecs.FullName, TableSpecs.Fields[id].Name);
      FlushCommand();
      TableSpecs.RemoveFieldSpecs(id);
    }

    public void RenameIndex(int id, string newName)
    {
      _builder.Clear();
      _builder.RenameIndex(TableSpecs.Id, id, TableSpecs.FullName, TableSpecs.Indexes[id].Name, newName);
      FlushCommand();
      // The cached name changes only after the rename command succeeded.
      TableSpecs.Indexes[id].Name = newName;
    }

    public void RenameForeignKey(int id, string newConstraint)
    {
      _builder.Clear();
      _builder.RenameForeignKey(TableSpecs.Id, id, TableSpecs.ForeignKeys[id].Name, newConstraint);
      FlushCommand();
      TableSpecs.ForeignKeys[id].Name = newConstraint;
    }

    public void ModifyField(IFieldSpecs fieldSpecs)
    {
      _builder.Clear();
      // The old field specs are captured before replacement so the builder gets both the old and
      // new definitions; removing and re-adding under the same id then swaps the entry.
      IFieldSpecs oldSpecs = TableSpecs.Fields[fieldSpecs.Id];
      _builder.ModifyField(TableSpecs.Id, TableSpecs.FullName, fieldSpecs, oldSpecs);
      FlushCommand();
      TableSpecs.RemoveFieldSpecs(fieldSpecs.Id);
      TableSpecs.AddFieldSpecs(fieldSpecs);
    }

    public ITableSpecs TableSpecs => _tableSpecs;

    void FlushCommand()
    {
      using (SqlCommand cmd = GetCommand())
      {
        SQLDebug.ExecuteNonQuery(cmd);
        // The structure change is signalled only once ExecuteNonQuery has returned without
        // throwing.
        Transaction.SignalStructureChanges();
      }
    }

    SqlCommand GetCommand()
    {
      return new SqlCommand(_builder.ToString(), Transaction.GetConnection(), Transaction.GetTransaction());
    }
  }
}
