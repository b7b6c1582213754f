/*
 * Creates an index on a table found by id. The rollback is a DropIndexCommand keyed by the id
 * taken from the index specs, and commit adds no step.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class AddIndexCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public IIndexSpecs Specs { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AddIndexCommand(long tableId, IIndexSpecs specs) {
        TableId = tableId;
        Specs = specs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage) {
        storage.GetTable(TableId).CreateIndex(Specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage) {
        // Storage is not consulted here; the index id comes only from the specs passed to the
        // constructor.
        return new DropIndexCommand(TableId, ((IDatabaseMember)Specs).Id);
    }
}
