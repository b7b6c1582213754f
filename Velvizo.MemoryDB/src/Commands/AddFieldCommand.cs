/*
 * Adds a field to one table of the in-memory storage as an undoable step: Execute looks the table
 * up by id and adds the field. The rollback drops the field again, using the id carried in the
 * same specs object. Commit needs no extra step.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class AddFieldCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public IFieldSpecs FieldSpecs { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AddFieldCommand(long tableId, IFieldSpecs fieldSpecs)
    {
        TableId = tableId;
        FieldSpecs = fieldSpecs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage)
    {
        var table = storage.GetTable(TableId);
        table.AddField(FieldSpecs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage)
    {
        // The explicit cast to IDatabaseMember reaches the field id, and it throws at run time if
        // the specs object does not implement that interface.
        return new DropFieldCommand(TableId, ((IDatabaseMember)FieldSpecs).Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }
}
