/*
 * Writes a set of compiled binary specs into the storage's binary store. The rollback depends on
 * what is stored under the same compiled id when it is built: if specs already exist, a copy of
 * them is written back; otherwise the entry is dropped.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class CopyCompiledCommand : IForwardCommand {

    public BinarySpecs Binaries { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CopyCompiledCommand(BinarySpecs binaries)
    {
        Binaries = binaries;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage)
    {
        storage.Binaries.CopyCompiled(Binaries);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage)
    {
        // The presence of the id decides between restoring the old specs and removing the entry,
        // so this call has to see the store as it was before Execute.
        if (storage.Binaries.TryGetCompiled(Binaries.CompiledId, out BinarySpecs originalSpecs))
        {
            // copying already existent specs
            return new CopyCompiledCommand(originalSpecs.GetCopy());
        }
        // ok, we are creating a new one
        return new DropCompiledCommand(Binaries.CompiledId);
    }
}
