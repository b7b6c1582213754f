/*
 * Registers a package under a given id and name in storage. Its rollback is a DropPackage with the
 * same id, and commit needs no extra step.
 */
using System.Runtime.CompilerServices;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class CreatePackage : IForwardCommand {

    public long PackageId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    public string PackageName { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CreatePackage(long id, string name)
    {
        PackageId = id;
        PackageName = name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage)
    {
        storage.AddPackage(PackageId, PackageName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage)
    {
        // The rollback needs only the id and never reads storage.
        return new DropPackage(PackageId);
    }
}
