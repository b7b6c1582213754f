/*
 * Renames a package through storage. The undo reads the package's current name from the
 * database-wide package specs and wraps it in another RenamePackage, so building it after Execute
 * would only apply the new name again.
 */
using Velvizo.MemoryDB.Storage;
using Velvizo.Database.Structure;
using Velvizo.Database;

namespace Velvizo.MemoryDB.Commands
{
    sealed class RenamePackage : IForwardCommand
    {
        public RenamePackage(long packageId, string newName)
        {
            PackageId = packageId;
            NewName = newName;
        }

        public long PackageId { get; }

        public string NewName { get; }

        public void Execute(DataStorage storage)
        {
            storage.RenamePackage(PackageId, NewName);
        }

        public void CommitExtraSteps(DataStorage storage)
        { }

        public ICommand GetRollbackCommand(DataStorage storage)
        {
            // Packages are looked up in storage.Specs, not through a table, and an unknown id
            // throws PackageNotFound.
            if (!storage.Specs.Packages.TryGetValue(PackageId, out var spec))
            {
                throw new MemoryDbException(Operations.PackageNotFound);
            }

            var oldName = spec.PackageName;

            return new RenamePackage(PackageId, oldName);
        }
    }
}
