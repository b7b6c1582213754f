/*
 * Implements ITable for an in-memory table. Most schema changes, such as adding or dropping
 * fields, indexes and foreign keys, setting the primary key, renaming and modifying fields, become
 * a command object tagged with this table's id. Each such command is executed by the owning
 * MemTransaction. Record edits go through a MemEditor created in the constructor, which reuses
 * this table's transaction and data table. TableSpecs reads straight from the wrapped DataTable.
 */
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Commands;
using Velvizo.MemoryDB.Storage;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Velvizo.MemoryDB.Adapter
{
    /// <summary>
    /// Combines a table and its requirements by Specs to be self sufficient. 
    /// Publishes the standard table interface. 
    /// Encapsulates access to the raw imlementation of the table.
    /// </summary>
    internal sealed class MemTable : ITable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DataTable dr;
        /// <summary>
        /// One editor per table, created in the constructor and handed out through Editor as
        /// IEditorAsync.
        /// </summary>
        private readonly MemEditor _editor;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly MemTransaction ds;

        public DataTable Table
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => dr;
        }

        /// <summary>
        /// Returns the same object as Transaction, typed as the ITransaction interface.
        /// </summary>
        public ITransaction Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Transaction;
        }

        public MemTransaction Transaction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ds;
        }

        /// <summary>
        /// Read from Table.Specs on every access rather than cached, so it reflects the specs the
        /// DataTable holds at that moment.
        /// </summary>
        public ITableSpecs TableSpecs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Table.Specs;
        }

        public IEditorAsync Editor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _editor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemTable(MemTransaction parent, DataTable table)
        {
            ds = parent;
            dr = table;
            // This must stay last: MemEditor's constructor reads Transaction and Table from this
            // instance, so both fields have to be set first.
            _editor = new MemEditor(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateIndex(IIndexSpecs specs)
        {
            // Schema changes follow one pattern: build a command carrying Table.Specs.Id and let
            // the transaction execute it.
            AddIndexCommand command = new AddIndexCommand(Table.Specs.Id, specs);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateForeignKey(IForeignKeySpecs specs, ITableSpecs foreignTableSpecs)
        {
            AddForeignKeyCommand command = new AddForeignKeyCommand(Table.Specs.Id, specs);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateField(IFieldSpecs specs)
        {
            // The new field's definition travels entirely in specs; the table is named only by its
            // id.
            AddFieldCommand command = new AddFieldCommand(Table.Specs.Id, specs);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropPrimaryKey()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreatePrimaryKey(IPrimaryKeySpecs specs)
        {
            // The whole key definition goes in the command, and the table is named by its id.
            SetPrimaryKeyCommand command = new SetPrimaryKeyCommand(Table.Specs.Id, specs);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropIndex(int id)
        {
            // Indexes are dropped by their numeric id, not by name.
            DropIndexCommand command = new DropIndexCommand(Table.Specs.Id, id);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropForeignKey(int id)
        {
            DropForeignKeyCommand command = new DropForeignKeyCommand(Table.Specs.Id, id);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropField(int id)
        {
            DropFieldCommand command = new DropFieldCommand(Table.Specs.Id, id);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameIndex(int id, string newName)
        {
            // The index to rename is identified by id, and newName is the only other value
            // carried.
            RenameIndexCommand command = new RenameIndexCommand(Table.Specs.Id, id, newName);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameForeignKey(int id, string newConstraint)
        {
            // The foreign key is identified by id; newConstraint is the name it receives.
            RenameForeignKeyCommand command = new RenameForeignKeyCommand(Table.Specs.Id, id, newConstraint);
            Transaction.ExecuteCommand(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyField(IFieldSpecs fieldSpecs)
        {
            // No separate id is passed, so the field to change must be identifiable from
            // fieldSpecs itself.
            ModifyFieldCommand command = new ModifyFieldCommand(Table.Specs.Id, fieldSpecs);
            Transaction.ExecuteCommand(command);
        }
    }
}
