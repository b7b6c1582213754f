/*
 * Removes a package by id from storage. The rollback recreates it with a CreatePackage that
 * carries the same id and the name taken from the package specs in storage, so the package must
 * still be registered when the rollback is built.
 */
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Commands;

sealed class DropPackage : IForwardCommand {

    public long PackageId { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropPackage(long packageId)
    {
        PackageId = packageId;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(DataStorage storage)
    {
        storage.DropPackage(PackageId);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommitExtraSteps(DataStorage storage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICommand GetRollbackCommand(DataStorage storage)
    {
        if (!storage.Specs.Packages.TryGetValue(PackageId, out IPackageSpecs packageSpecs))
        {
            // With no package under this id there is nothing to restore, so the rollback throws a
            // MemoryDbException instead of returning a command.
            throw new MemoryDbException(Properties.TEMP.CantRollbackNoPackage);
        }
        return new CreatePackage(PackageId, packageSpecs.PackageName);
    }
}
