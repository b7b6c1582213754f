/*
 * Removes compiled binaries by id from the storage's binary store. To undo this, the specs
 * currently stored under that id are read and wrapped in a CopyCompiledCommand that writes them
 * back.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class DropCompiledCommand : IForwardCommand {

    public long CompiledId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropCompiledCommand(long compiledId)
    {
        CompiledId = compiledId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage)
    {
        storage.Binaries.DropCompiled(CompiledId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage)
    {
        // The read needs the entry to still exist, so the rollback has to be built before Execute
        // drops it.
        BinarySpecs backup = storage.Binaries.ReadCompiled(CompiledId);
        return new CopyCompiledCommand(backup);
    }
}
