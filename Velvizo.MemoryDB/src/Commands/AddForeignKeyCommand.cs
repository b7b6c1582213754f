/*
 * Creates a foreign key on a table found by id. Its rollback drops the key again by the id read
 * from the same specs, and nothing extra happens at commit.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class AddForeignKeyCommand : IForwardCommand {

    public long TableId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public IForeignKeySpecs Specs { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AddForeignKeyCommand(long tableId, IForeignKeySpecs specs) {
        TableId = tableId;
        Specs = specs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage) {
        storage.GetTable(TableId).CreateForeignKey(Specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage) {
        // The rollback depends on the specs also implementing IDatabaseMember, because an explicit
        // interface cast that fails throws InvalidCastException.
        return new DropForeignKeyCommand(TableId, ((IDatabaseMember)Specs).Id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }
}
