/*
 * Caches one database's table map in memory: package names by id, table previews holding a name
 * and a package id, and full ITableSpecs loaded when first asked for. LoadStructure must run
 * first, because GetTableSpecs and GetTableFullName index the preview and package dictionaries
 * directly and throw KeyNotFoundException for ids those lack. Rename, move and drop calls edit
 * these dictionaries in place without reloading from the server, and SignalStructureChange passes
 * the database name up to the owning adapter.
 */
using Velvizo.Database;
using Velvizo.Database.Structure;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace Velvizo.Adapters.SqlServer
{
    internal sealed class TablesInfo
    {
        private readonly SqlServerAdapter _parent;
        private readonly string _databaseName;
        private readonly Dictionary<long, TablePreview> _tablesPreview;
        /// <summary>
        /// Filled as specs are first loaded or handed in through AddTableSpecs; a missing entry
        /// means the specs are not loaded yet.
        /// </summary>
        private readonly Dictionary<long, ITableSpecs> _tables;
        private readonly Dictionary<long, string> _packageNames;

        /// <summary>
        /// Returns the live dictionary, so callers see and can change the same entries this class
        /// edits.
        /// </summary>
        public Dictionary<long, string> PackageNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _packageNames; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TablesInfo(SqlServerAdapter parent, string databaseName)
        {
            _tablesPreview = new Dictionary<long, TablePreview>();
            _tables = new Dictionary<long, ITableSpecs>();
            _packageNames = new Dictionary<long, string>();
            _parent = parent;
            _databaseName = databaseName;
        }

        public IReadOnlyDictionary<long, TablePreview> TablesPreview
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _tablesPreview; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITableSpecs GetTableSpecs(long tableId, SQLServerConnection db)
        {
            ITableSpecs specs;
            if (_tables.TryGetValue(tableId, out specs))
                return specs;

            var tablePreview = _tablesPreview[tableId];
            var packageName = PackageNames[tablePreview.PackageId];
            return LoadTableSpecs(tableId, tablePreview.Name, tablePreview.PackageId, packageName, db);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStructure(SqlConnection cnx)
        {
            LoadPackages(cnx);
            LoadTables(cnx);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadTables(SqlConnection cnx)
        {
            var builder = new CodeBuilder();
            // Only the previews are cleared; specs already in _tables stay cached across a reload.
            ClearNames();
            builder.Clear();
            builder.ReadTableMap();
            using (var command = new SqlCommand(builder.ToString(), cnx))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Ids are read as Int32 and widened to long; Add throws on a duplicate table
                    // id.
                    long id = reader.GetInt32(0);
                    var tableName = reader.GetString(1);
                    long packageId = reader.GetInt32(2);

                    _tablesPreview.Add(id, new TablePreview(tableName, packageId));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadPackages(SqlConnection cnx)
        {
            // Cleared first so that a repeated load does not hit Dictionary.Add's duplicate-key
            // exception.
            PackageNames.Clear();
            var builder = new CodeBuilder();
            builder.ReadPackageMap();
            using (var command = new SqlCommand(builder.ToString(), cnx))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    long id = reader.GetInt32(0);
                    var packageName = reader.GetString(1);

                    PackageNames.Add(id, packageName);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTableSpecs(long tableId, ITableSpecs specs)
        {
            // Add throws if specs for this id are already cached.
            _tables.Add(tableId, specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITableSpecs LoadTableSpecs(long tableId, string tableName, long packageId, string packageName, SQLServerConnection db)
        {
            // Loads inside the connection's current transaction; the result is cached with Add, so
            // calling this for an id that is already cached throws instead of replacing it.
            var loader = new TableSpecsLoader(tableId, tableName, packageId, packageName);
            var specs = loader.Load(db.GetConnection(), db.GetSQLTransaction());
            _tables.Add(tableId, specs);
            return specs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTableFullName(long tableId)
        {
            // Example: a table named Orders in package Sales gives "Sales.Orders".
            var tablePreview = _tablesPreview[tableId];
            return PackageNames[tablePreview.PackageId] + "." + tablePreview.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SignalStructureChange()
        {
            _parent.SignalStructureChange(_databaseName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropTable(long tableId)
        {
            _tablesPreview.Remove(tableId);
            _tables.Remove(tableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropPackage(long packageId)
        {
            // Previews that point at this package stay, so GetTableFullName or GetTableSpecs for
            // them then throws on the missing package.
            PackageNames.Remove(packageId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameTable(long tableId, string newName)
        {
            // Throws if the id has no preview; loaded specs, if any, take the new name too, so
            // both views agree.
            _tablesPreview[tableId].Name = newName;
            if (_tables.ContainsKey(tableId))
                _tables[tableId].Name = newName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveTable(long tableId, long newPackageId)
        {
            _tablesPreview[tableId].PackageId = newPackageId;
            // Cached specs are dropped instead of updated, so the next GetTableSpecs reloads them
            // with the new package's name.
            _tables.Remove(tableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenamePackage(long packageId, string newName)
        {
            // Removing and then adding works whether or not the id was present, and replaces any
            // existing name.
            PackageNames.Remove(packageId);
            PackageNames.Add(packageId, newName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearNames()
        {
            _tablesPreview.Clear();
        }
    }
}
