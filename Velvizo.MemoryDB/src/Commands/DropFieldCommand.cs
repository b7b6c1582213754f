/*
 * Drops a field from a table in two phases: Execute calls DropField on the table, and
 * DropFieldInRecords runs only in CommitExtraSteps. The rollback re-adds the field from a copy of
 * its current specs, which it reads from the table.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class DropFieldCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public int FieldId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropFieldCommand(long tableId, int fieldId)
    {
        TableId = tableId;
        FieldId = fieldId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage)
    {
        var table = storage.GetTable(TableId);
        table.DropField(FieldId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage)
    {
        var table = storage.GetTable(TableId);
        // The field's specs are looked up by FieldId in the table specs, so the field must still
        // be listed there when this is called.
        IFieldSpecs specs = table.Specs.Fields[FieldId].GetCopy();
        return new AddFieldCommand(TableId, specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage)
    {
        var table = storage.GetTable(TableId);
        table.DropFieldInRecords(FieldId);
    }
}
