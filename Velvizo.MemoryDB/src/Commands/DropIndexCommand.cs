/*
 * Drops an index from a table by id. Undo is an AddIndexCommand built from the index specs read
 * out of the table, and commit needs no extra step.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class DropIndexCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public int IndexId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropIndexCommand(long tableId, int indexId)
    {
        TableId = tableId;
        IndexId = indexId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage) {
        storage.GetTable(TableId).DropIndex(IndexId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage) {
        // The index is fetched by IndexId from the live table specs, so the rollback must be built
        // while the index is still listed. That specs object is passed on to AddIndexCommand as
        // read.
        IIndexSpecs specs = storage.GetTable(TableId).Specs.Indexes[IndexId];
        return new AddIndexCommand(TableId, specs);
    }
}
