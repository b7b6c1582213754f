/*
 * Holds every foreign key of one table, keyed by foreign key id, and passes each insert, update
 * and delete hook to all of them in turn. It also creates and drops foreign keys while the table
 * holds data. Creation first checks the metadata on a copy and checks the existing rows, and only
 * then registers the key and counts the references those rows already make. Dropping removes the
 * key and takes those counts back. The hooks keep the pairing used by each DataForeignKey: a
 * Validate call fills per-key caches that the following Before call reads.
 */
namespace Velvizo.MemoryDB.Storage
{
    using Velvizo.Database.Structure;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal sealed class DataForeignKeys
    {
        private readonly ITableSpecs _specs;
        private readonly DataTable _parent;
        private readonly DataStorage _storage;
        private readonly Dictionary<int, DataForeignKey> _foreignKeys;

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataForeignKeys(DataTable parent, ITableSpecs specs)
        {
            _foreignKeys = new Dictionary<int, DataForeignKey>();
            _parent = parent;
            _storage = parent.Parent;
            _specs = specs;

            // Builds one DataForeignKey for each foreign key already in the table specs, under the
            // same id.
            LoadForeignKeys();
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadForeignKeys()
        {
            foreach (var pair in _specs.ForeignKeys)
            {
                _foreignKeys.Add(pair.Key, new DataForeignKey(_parent, pair.Value));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateInsert(DataRecord record)
        {
            // A throw from any key stops the loop; up to that point no counter has changed,
            // because validation only looks up and caches.
            foreach (DataForeignKey foreignKey in _foreignKeys.Values)
            {
                foreignKey.ValidateInsert(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeInsert()
        {
            // Relies on the caches left by the preceding ValidateInsert of the same record.
            foreach (DataForeignKey foreignKey in _foreignKeys.Values)
            {
                foreignKey.BeforeInsert();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateUpdate(DataRecord record, DataRecord partialUpdate)
        {
            foreach (DataForeignKey foreignKey in _foreignKeys.Values)
            {
                foreignKey.ValidateUpdate(record, partialUpdate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeUpdate()
        {
            foreach (DataForeignKey foreignKey in _foreignKeys.Values)
            {
                foreignKey.BeforeUpdate();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDelete(DataRecord record)
        {
            // Each key lowers, by one, the counter of the record this row points to.
            foreach (DataForeignKey foreignKey in _foreignKeys.Values)
            {
                foreignKey.BeforeDelete(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateForeignKey(IForeignKeySpecs specs)
        {
            // Both checks run before anything is written, so a failing check leaves the specs, the
            // key map and the counters untouched; registering and counting happen only after both
            // pass.
            ValidateForeignKeyMetadata(specs);
            ValidateForeignKeyOnExistingRecords(specs);
            CreateMetadata(specs);
            IncreaseCounterForeignTable(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateForeignKeyMetadata(IForeignKeySpecs specs)
        {
            // validate metadata
            if (_foreignKeys.ContainsKey(specs.Id))
            {
                string msg = string.Format(Resources.DataForeignKeyCreateTableAlreadyExist, _parent.Specs.Name, specs.Id);
                throw new MemoryDbException(msg);
            }
            // Validation works on copies of the database and table specs with the new key added,
            // so an invalid key is rejected without altering the live specs.
            _parent.GenerateCopy(out IDatabaseSpecs databaseSpecs, out ITableSpecs tableSpecs);
            tableSpecs.AddForeignKeySpecs(specs);
            DataTable.ValidateTable(databaseSpecs, tableSpecs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateForeignKeyOnExistingRecords(IForeignKeySpecs specs)
        {
            // Every current row of this table is checked: a null key value is allowed, and any
            // other value must match a record in the target table.
            DataTable foreignTable = _storage.GetTable(specs.TableTo);
            foreach (DataRecord record in _parent.Records.GetAllRecords())
            {
                DataIndexKey indexKey = record.GetForeignKeyValue(specs);

                // if contains foreign key value, must exist on foreign entity
                if (!indexKey.IsNull())
                {
                    // foreign entity must exist
                    if (!foreignTable.TryGetRecord(indexKey, out DataRecord foreignRecord))
                    {
                        throw new MemoryDbException(Resources.DataForeignKeyCreateForeignNotFound);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateMetadata(IForeignKeySpecs specs)
        {
            // Registers the key in the live table specs and in the local map, so later inserts,
            // updates and deletes pass through it.
            _parent.Specs.AddForeignKeySpecs(specs);
            DataForeignKey newOne = new DataForeignKey(_parent, specs);
            _foreignKeys.Add(specs.Id, newOne);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IncreaseCounterForeignTable(IForeignKeySpecs specs)
        {
            // Counts the references the existing rows already make, one increase per row with a
            // non-null value, so later deletes and updates have matching counts to decrease. For
            // example, three rows pointing at record A raise A's counter by three.
            DataTable foreignTable = _storage.GetTable(specs.TableTo);
            foreach (DataRecord record in _parent.Records.GetAllRecords())
            {
                DataIndexKey indexKey = record.GetForeignKeyValue(specs);

                // if contains foreign key value, must exist on foreign entity
                if (!indexKey.IsNull())
                {
                    // foreign entity must exist
                    if (foreignTable.TryGetRecord(indexKey, out DataRecord foreignRecord))
                    {
                        foreignRecord.IncreaseCounter();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropForeignKey(IForeignKeySpecs specs)
        {
            // Metadata is removed first; the counters can still be found because the passed specs
            // are enough to rebuild each row's key and locate the target table.
            DropForeignKeyInMetadata(specs);
            DecreaseCountersForeignTable(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DropForeignKeyInMetadata(IForeignKeySpecs specs)
        {
            _parent.Specs.RemoveForeignKeySpecs(specs.Id);
            _foreignKeys.Remove(specs.Id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DecreaseCountersForeignTable(IForeignKeySpecs specs)
        {
            // Reverses IncreaseCounterForeignTable with one decrease per row with a non-null
            // value; values that match no record are skipped.
            DataTable foreignTable = _storage.GetTable(specs.TableTo);
            foreach (DataRecord record in _parent.Records.GetAllRecords())
            {
                DataIndexKey indexKey = record.GetForeignKeyValue(specs);

                // if contains foreign key value, must exist on foreign entity
                if (!indexKey.IsNull())
                {
                    // foreign entity must exist
                    if (foreignTable.TryGetRecord(indexKey, out DataRecord foreignRecord))
                    {
                        foreignRecord.DecreaseCounter();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateDropField(int fieldId)
        {
            // Throws at the first foreign key that uses the field.
            foreach (DataForeignKey foreignKey in _foreignKeys.Values)
            {
                foreignKey.ValidateDropField(fieldId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameForeignKey(int foreignKeyId, string newName)
        {
            // An unknown id makes the dictionary indexer throw KeyNotFoundException.
            _foreignKeys[foreignKeyId].Rename(newName);
        }

        #endregion
    }
}
