/*
 * Keeps an in-memory database: a specs object describing packages and tables, a map from table ID
 * to its DataTable, a parallel map of light previews (name and package ID), and a BinaryStorage.
 * Package and table changes mostly edit the live specs first, then call IsValid; on failure they
 * undo the edit and throw MemoryDbException. CreateTable instead validates against a copy before
 * touching anything. Denormalized values, the package name held in table specs and the preview
 * entries, are only updated by hand after validation succeeds, so _tables, _preview and
 * Specs.Tables must stay keyed by the same table IDs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;

namespace Velvizo.MemoryDB.Storage
{
    internal sealed class DataStorage
    {
        //Properties

        private readonly Dictionary<long, DataTable> _tables;
        /// <summary>
        /// Holds one entry per entry in _tables, under the same ID; every path that adds or removes
        /// a table updates both maps.
        /// </summary>
        private readonly Dictionary<long, TablePreview> _preview;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly BinaryStorage _binaries;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDatabaseSpecs _specs;

        public BinaryStorage Binaries
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _binaries;
        }

        //Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataStorage(string dbName)
        {
            _tables = new Dictionary<long, DataTable>();
            _preview = new Dictionary<long, TablePreview>();
            // Specs reads _specs, so the specs object must be created before the name is assigned
            // on the next line.
            _specs = StructureFactory.CreateDatabaseSpecs();
            Specs.Name = dbName;
            _binaries = new BinaryStorage();
        }

        //Methods

        public IDatabaseSpecs Specs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _specs;
        }

        /// <summary>
        /// The dictionary is read-only to callers, but its entries are mutated in place by
        /// MoveTable and RenameTable.
        /// </summary>
        public IReadOnlyDictionary<long, TablePreview> TablesPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _preview;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable GetTable(long tableId)
        {
            // Dictionary indexer: an unknown ID throws KeyNotFoundException rather than returning
            // null.
            return _tables[tableId];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddPackage(long id, string name)
        {
            //Validation
            if (Specs.Packages.ContainsKey(id))
            {
                // The duplicate ID is rejected before anything is added, so no rollback is needed
                // on this path.
                string message = string.Format("The database already contains a package with ID \"{0}\"", id);
                throw new MemoryDbException(message);
            }

            //Execution
            Specs.AddPackage(id, name);
            // A package that passes the ID check can still make the specs invalid; dropping it
            // again restores the previous state before throwing.
            if (!Specs.IsValid(out string errorMessage))
            {
                //Rollback
                Specs.DropPackage(id);
                throw new MemoryDbException(errorMessage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropPackage(long id)
        {
            //Execution
            IPackageSpecs tmp = Specs.Packages[id];
            // The package object is captured first so a rejected drop can re-add it; only its ID
            // and name are restored.
            Specs.DropPackage(id);
            if (!Specs.IsValid(out string errorMessage))
            {
                //Rollback
                Specs.AddPackage(id, tmp.PackageName);
                throw new MemoryDbException(errorMessage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenamePackage(long packageId, string newName)
        {
            //Execution
            IPackageSpecs package = Specs.Packages[packageId];
            string tmp = package.PackageName;
            package.PackageName = newName;
            // The rename is applied to the live package object, so on failure the old name is
            // written back before throwing.
            if (!Specs.IsValid(out string errorMessage))
            {
                //Rollback
                package.PackageName = tmp;
                throw new MemoryDbException(errorMessage);
            }

            //Update the denormalized field in tables specs
            foreach (ITableSpecs specs in Specs.Tables.Values)
            {
                // Table specs keep their own copy of the package name; they are only touched after
                // the rename is accepted, so a rejected rename leaves them as they were.
                if (specs.PackageId == packageId)
                {
                    specs.PackageName = newName;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindPackage(string packageName, out long packageId)
        {
            // Linear scan returning the first package whose name is equal under ordinal,
            // case-sensitive string ==.
            foreach (IPackageSpecs package in Specs.Packages.Values)
            {
                if (package.PackageName == packageName)
                {
                    packageId = package.PackageId;
                    return true;
                }
            }

            // On a miss packageId is set to 0; callers should rely on the returned bool.
            packageId = 0;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateTable(ITableSpecs tableSpecs)
        {
            // Validation completes before execution, so a rejected spec leaves _tables, _preview
            // and Specs unchanged.
            ValidateCreateTable(tableSpecs);
            ExecuteCreateTable(tableSpecs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateCreateTable(ITableSpecs tableSpecs)
        {
            //Checking if the new table id is duplicated
            if (_tables.ContainsKey(tableSpecs.Id))
            {
                throw new MemoryDbException("A table with the specified ID was already created");
            }

            //Checking if the new table leaves the database in a valid state
            IDatabaseSpecs copy = Specs.GetCopy();
            copy.AddTable(tableSpecs);
            if (!copy.IsValid(out string errorMessage))
            {
                throw new MemoryDbException(errorMessage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteCreateTable(ITableSpecs tableSpecs)
        {
            //Creating the new table
            DataTable table = new DataTable(this, tableSpecs);
            // The DataTable, its preview and the specs entry are all registered under
            // tableSpecs.Id, matching the order used by RestoreTable.
            _tables.Add(tableSpecs.Id, table);
            _preview.Add(tableSpecs.Id, new TablePreview(tableSpecs.Name, tableSpecs.PackageId));
            Specs.AddTable(tableSpecs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropTable(long tableId)
        {
            //Validation
            ITableSpecs tableCopy = Specs.Tables[tableId];

            //Execution
            Specs.DropTable(tableId);
            // The specs entry is removed first and validated; the captured specs are re-added on
            // failure, and the data maps are only cleared after success so rows survive a rejected
            // drop.
            if (!Specs.IsValid(out string errorMessage))
            {
                //Reversion
                Specs.AddTable(tableCopy);
                throw new MemoryDbException(errorMessage);
            }

            _tables.Remove(tableId);
            _preview.Remove(tableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RestoreTable(ITableSpecs specs, DataTable table)
        {
            //Specs
            Specs.AddTable(specs);
            //Data
            _tables.Add(specs.Id, table);
            // Unlike CreateTable, no validation runs here, and the supplied DataTable is
            // registered with whatever rows it holds instead of a new empty one.
            _preview.Add(specs.Id, new TablePreview(specs.Name, specs.PackageId));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveTable(long tableId, long newPackageId)
        {
            //Validation
            if (!Specs.Packages.TryGetValue(newPackageId, out IPackageSpecs package))
            {
                // The destination is checked up front because its name is needed for the
                // denormalized PackageName on the table specs.
                throw new MemoryDbException("Cannot move the table. The destination package doesn't exist");
            }

            ITableSpecs table = Specs.Tables[tableId];

            //Execution
            long oldPackage = table.PackageId;
            string oldPackageName = table.PackageName;
            table.PackageId = newPackageId;
            table.PackageName = package.PackageName;
            // Both PackageId and PackageName were changed, so both are reverted if validation
            // fails; the preview's PackageId is only updated once the move is accepted.
            if (!Specs.IsValid(out string errorMessage))
            {
                //Rollback
                table.PackageId = oldPackage;
                table.PackageName = oldPackageName;
                throw new MemoryDbException(errorMessage);
            }

            //Update the denormalized field in table preview
            _preview[tableId].PackageId = newPackageId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameTable(long tableId, string newName)
        {
            //Execution
            ITableSpecs specs = Specs.Tables[tableId];
            string tmp = specs.Name;
            specs.Name = newName;
            // Only after the new name is accepted is the preview's Name updated, so a failed
            // rename leaves the preview consistent with the specs.
            if (!Specs.IsValid(out string errorMessage))
            {
                //Rollback
                specs.Name = tmp;
                throw new MemoryDbException(errorMessage);
            }

            //Update the denormalized field in table preview
            _preview[tableId].Name = newName;
        }
    }
}
