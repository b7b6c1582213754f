/*
 * Applies schema changes to one Firebird table and keeps that table's in-memory specs in step with
 * it. Each change method clears the shared CodeBuilder and has it emit the statement text.
 * FlushCommand then runs that text on the owning FireTransaction's connection and transaction, and
 * only after that is TableSpecs updated. Because the builder is one reused field, change calls on
 * the same instance must not overlap. Row editing is handed to a FireEditor built around this
 * table.
 */
using System.Data.Common;
using System.Globalization;
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.Firebird
{
    // Represents a table in a Firebird Database.
    // Responsible for handling TableSpecs
    internal sealed class FireTable : ITable
    {
        private readonly FireEditor     _editor;
        /// <summary>
        /// Reused for every statement, so each change method clears it first; otherwise the
        /// previous statement's text would be sent again.
        /// </summary>
        private readonly CodeBuilder    _builder;
        private readonly FireTransaction     _transaction;
        private readonly ITableSpecs        _tableSpecs;

        public FireTable(ITableSpecs specs, FireTransaction tx)
        {
            _builder    = new CodeBuilder();
            // Must be assigned before the editor is built, because the next line reads
            // TableSpecs.Id through this field.
            _tableSpecs = specs;
            _editor     = new FireEditor(this, TableSpecs.Id);
            _transaction = tx;
        }

        public FireTransaction Transaction => _transaction;

        public IEditorAsync Editor => _editor;

        public void CreateIndex(IIndexSpecs specs)
        {
            _builder.Clear();
            _builder.CreateIndex(TableSpecs, specs);
            FlushCommand();
            // Specs are updated after FlushCommand, so if execution throws, this line is skipped
            // and the cached specs still describe the unchanged table.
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
            TableSpecs.PrimaryKey   = specs;
        }

        public void DropPrimaryKey()
        {
            _builder.Clear();
            _builder.DropPrimaryKey(TableSpecs);
            FlushCommand();
            TableSpecs.PrimaryKey   = null;
        }

        public void DropIndex(int id)
        {
            _builder.Clear();
            _builder.DropIndex(TableSpecs.Id, id);
            FlushCommand();
            TableSpecs.RemoveIndexSpecs(id);
        }

        public void DropForeignKey(int id)
        {
            _builder.Clear();
            _builder.DropForeignKey(TableSpecs.Id, id, Firename(TableSpecs));
            FlushCommand();
            TableSpecs.RemoveForeignKeySpecs(id);
        }

        public void DropField(int id)
        {
            _builder.Clear();
            // The field's name is read here, before RemoveFieldSpecs deletes the entry that holds
            // it.
            _builder.DropField(TableSpecs.Id, id, Firename(TableSpecs), TableSpecs.Fields[id].Name);
            FlushCommand();
            TableSpecs.RemoveFieldSpecs(id);
        }

        public void RenameIndex(int id, string newName)
        {
            _builder.Clear();
            _builder.RenameIndex(TableSpecs.Id, id, newName);
            FlushCommand();
            TableSpecs.Indexes[id].Name = newName;
        }

        public void RenameForeignKey(int id, string newConstraint)
        {
            _builder.Clear();
            _builder.RenameForeignKey(TableSpecs.Id, id, newConstraint);
            FlushCommand();
            TableSpecs.ForeignKeys[id].Name  = newConstraint;
        }

        public static string Firename(ITableSpecs table)
        {
            return Firename(table.Id);
        }

        public static string Firename(long tableId)
        {
            // Builds a quoted name from the id, so 42 becomes "_42". The invariant culture keeps
            // the digits free of culture formatting.
            return "\"_" + tableId.ToString(CultureInfo.InvariantCulture) + "\"";
        }

        public void ModifyField(IFieldSpecs fieldSpecs)
        {
            _builder.Clear();

            // The current field definition is captured before the specs are replaced, so the
            // builder can compare the old and new definitions.
            IFieldSpecs baseFieldSpecs = TableSpecs.Fields[fieldSpecs.Id];

            _builder.ModifyField(TableSpecs.Id, Firename(TableSpecs), fieldSpecs, baseFieldSpecs);

            FlushCommand();

            // Replaces the stored field by removing it and then re-adding it under the same id.
            TableSpecs.RemoveFieldSpecs(fieldSpecs.Id);
            TableSpecs.AddFieldSpecs(fieldSpecs);
        }

        public ITableSpecs TableSpecs => _tableSpecs;

        public ITransaction Parent => Transaction;

        private void FlushCommand()
        {
            using (FbCommand cmd = GetCommand())
            {
                FireDebug.ExecuteNonQuery(cmd);
                // Runs only if the statement executed without throwing, and passes the structure
                // change up through the transaction to its connection.
                Transaction.SignalStructureChanges();
            }
        }

        private FbCommand GetCommand()
        {
            // Takes the builder's current text and binds it to the transaction's connection and
            // open FbTransaction.
            return new FbCommand(_builder.ToString(), Transaction.GetConnection(), Transaction.GetTransaction());
        }
    }
}
