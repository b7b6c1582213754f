/*
 * Caches what is known about a database's tables and packages. LoadStructure loads package names
 * and lightweight table previews (name and package id) for every table; full table specs are
 * loaded on demand. LoadStructure must run first, because GetTableSpecs looks up the preview and
 * its package name before loading specs through TableSpecsLoader. The add, rename, move and drop
 * methods only edit these dictionaries, since callers run the matching statements.
 * Structure-change notices are forwarded to the adapter under this database's name.
 */
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Structure;

namespace Velvizo.Adapters.Firebird
{
    internal sealed class TablesInfo
    {
        private readonly FireAdapter                            _parent;
        private readonly string                                 _databaseName;
        private readonly Dictionary<long, TablePreview>         _tablesPreview;
        /// <summary>
        /// Full specs, filled lazily by LoadTableSpecs or directly by AddTableSpecs; a table can
        /// have a preview but no entry here.
        /// </summary>
        private readonly Dictionary<long, ITableSpecs>          _tables;
        private readonly Dictionary<long, string>               _packageNames;

        public TablesInfo(FireAdapter parent, string databaseName)
        {
            _tablesPreview  = new Dictionary<long, TablePreview>();
            _tables         = new Dictionary<long, ITableSpecs>();
            _packageNames   = new Dictionary<long, string>();
            _parent         = parent;
            _databaseName   = databaseName;
        }

        public IReadOnlyDictionary<long, TablePreview>  TablesPreview => _tablesPreview;

        public ITableSpecs GetTableSpecs(long tableId, FireConnection db)
        {
            if (_tables.TryGetValue(tableId, out var specs))
            {
                return specs;
            }

            // Throws KeyNotFoundException for an id with no preview, and also if its package id is
            // missing from PackageNames.
            TablePreview preview = _tablesPreview[tableId];
            string       packageName = PackageNames[preview.PackageId];
            return LoadTableSpecs(tableId, preview.Name, preview.PackageId, packageName, db);
        }

        public Dictionary<long, string> PackageNames => _packageNames;

        public void LoadStructure(FbConnection cnx)
        {
            // Each load clears its own dictionary first, so calling this again rebuilds package
            // names and previews, while cached full specs in _tables stay as they were.
            LoadPackages(cnx);
            LoadTables(cnx);
        }

        private void LoadTables(FbConnection cnx)
        {
            CodeBuilder builder = new CodeBuilder();
            ClearNames();
            builder.Clear();
            builder.ReadTableMap();
            using (FbCommand cmd = new FbCommand(builder.ToString(), cnx))
            {
                using (FbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Ids are read as 32-bit columns and widened to long keys; a duplicate
                        // table id in the result makes Add throw.
                        long    tableId     = dr.GetInt32(0);
                        string  tableName   = dr.GetString(1);
                        long    pkgId       = dr.GetInt32(2);
                        _tablesPreview.Add(tableId, new TablePreview(tableName, pkgId));
                    }
                }
            }
        }

        private void LoadPackages(FbConnection cnx)
        {
            PackageNames.Clear();
            CodeBuilder builder  = new CodeBuilder();
            builder.ReadPackageMap();
            using (FbCommand cmd = new FbCommand(builder.ToString(), cnx))
            {
                using (FbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        long    packageId   = dr.GetInt32(0);
                        string  packageName = dr.GetString(1);
                        PackageNames.Add(packageId, packageName);
                    }
                }
            }
        }

        public void AddTableSpecs(long tableId, ITableSpecs specs)
        {
            _tablesPreview.Add(tableId, new TablePreview(specs.Name, specs.PackageId));
            // Both Adds throw if the id is already present, so a table can be added only once
            // unless it is dropped first.
            _tables.Add(tableId, specs);
        }

        public ITableSpecs LoadTableSpecs(long tableId, string tableName, long packageId, string packageName, FireConnection db)
        {
            TableSpecsLoader    loader  = new TableSpecsLoader(tableId, tableName, packageId, packageName);
            // Loads through the connection and transaction that db returns, then caches the
            // result. A second load for the same id would make Add throw, which is why
            // GetTableSpecs checks the cache first.
            ITableSpecs               specs   = loader.Load(db.GetConnection(), db.GetFbTransaction());
            _tables.Add(tableId, specs);
            return specs;
        }

        internal void SignalStructureChange()
        {
            _parent.SignalStructureChange(_databaseName);
        }

        public void DropTable(long tableId)
        {
            _tablesPreview.Remove(tableId);
            _tables.Remove(tableId);
        }

        public void DropPackage(long packageId)
        {
            // Only the name is removed; previews and specs of tables that still point at this
            // package id are left unchanged.
            PackageNames.Remove(packageId);
        }

        public void RenameTable(long tableId, string newName)
        {
            // The preview must exist or the indexer throws; full specs are renamed only if they
            // have been loaded.
            _tablesPreview[tableId].Name  = newName;
            if (_tables.ContainsKey(tableId))
            {
                _tables[tableId].Name   = newName;
            }
        }

        public void MoveTable(long tableId, long newPackageId)
        {
            // Cached full specs move too, as RenameTable renames them.
            _tablesPreview[tableId].PackageId = newPackageId;
            if (_tables.ContainsKey(tableId))
            {
                _tables[tableId].PackageId = newPackageId;
            }
        }

        public void RenamePackage(long packageId, string newName)
        {
            // Remove followed by Add leaves the id mapped to newName even if it was not present
            // before.
            PackageNames.Remove(packageId);
            PackageNames.Add(packageId, newName);
        }

        private void ClearNames()
        {
            _tablesPreview.Clear();
        }
    }
}
