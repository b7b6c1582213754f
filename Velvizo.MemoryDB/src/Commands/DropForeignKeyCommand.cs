/*
 * Drops a foreign key from a table by its id. The rollback re-creates the key through
 * AddForeignKeyCommand, using a copy of the specs found in the table. Commit adds no step.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class DropForeignKeyCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public int ForeignKeyId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropForeignKeyCommand(long tableId, int foreignKeyId)
    {
        TableId = tableId;
        ForeignKeyId = foreignKeyId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage) {
        storage.GetTable(TableId).DropForeignKey(ForeignKeyId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage) {
        // The key is looked up in the table specs by ForeignKeyId, so it must still be present
        // when the rollback is built. AddForeignKeyCommand receives a copy of it.
        IForeignKeySpecs specs = storage.GetTable(TableId).Specs.ForeignKeys[ForeignKeyId];
        return new AddForeignKeyCommand(TableId, specs.GetCopy());
    }
}
