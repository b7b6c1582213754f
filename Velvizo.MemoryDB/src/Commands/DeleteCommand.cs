/*
 * Deletes one record from a table found by id. The command keeps the record object, so the
 * rollback reinserts that same record through an InsertCommand. Commit needs nothing more.
 */
using System.Runtime.CompilerServices;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class DeleteCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public DataRecord Record { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DeleteCommand(long tableId, DataRecord record) {
        TableId = tableId;
        Record = record;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage) {
        DataTable table = storage.GetTable(TableId);
        table.Delete(Record);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage) {
        // The restore depends on Record still holding the deleted data, because the same instance
        // is passed back in.
        return new InsertCommand(TableId, Record);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }
}
