/*
 * Enforces one foreign key of a table: every non-null referencing value must match a record in the
 * target table, and a counter on each referenced record is kept in step as rows are inserted,
 * updated or deleted. Each operation is split into a Validate step and a Before step. The Validate
 * step looks up the referenced records, caches them, and throws on a dangling reference. The
 * Before step then changes counters from that cache, so the Validate call for an operation must
 * run just before its Before call. A null key value means no reference and is accepted.
 */
namespace Velvizo.MemoryDB.Storage
{
    using Velvizo.Database.Structure;
    using System.Runtime.CompilerServices;

    internal sealed class DataForeignKey
    {
        private readonly DataStorage _storage;
        private readonly DataTable _parent;
        private readonly IForeignKeySpecs _specs;
        /// <summary>
        /// Referenced record found by the last ValidateInsert, or null when that key was null;
        /// BeforeInsert reads it.
        /// </summary>
        private DataRecord _cachedInsert;
        /// <summary>
        /// Record referenced before the last validated update, which BeforeUpdate decrements. It is
        /// null when the key did not change, was null, or matched no record.
        /// </summary>
        private DataRecord _cachedUpdateBefore;
        /// <summary>
        /// Record referenced after the last validated update, which BeforeUpdate increments. It is
        /// null when the key did not change or is null.
        /// </summary>
        private DataRecord _cachedUpdateAfter;

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataForeignKey(DataTable parent, IForeignKeySpecs specs)
        {
            _parent = parent;
            // Only the storage is held; the target table is resolved through TableTo on every
            // call.
            _storage = parent.Parent;
            _specs = specs;
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataTable GetForeignTable()
        {
            return _storage.GetTable(_specs.TableTo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateInsert(DataRecord record)
        {
            // Cleared first so that a null key leaves no stale record from an earlier insert for
            // BeforeInsert to count.
            _cachedInsert = null;
            DataTable foreignTable = GetForeignTable();
            DataIndexKey indexKey = record.GetForeignKeyValue(_specs);
            if (!indexKey.IsNull())
            {
                if (!foreignTable.TryGetRecord(indexKey, out _cachedInsert))
                {
                    string msg = string.Format(Resources.DataForeignKeyForeignNotFound, _specs.Name);
                    throw new MemoryDbException(msg);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeInsert()
        {
            if (_cachedInsert != null)
            {
                // Each inserted referencing row adds one to the counter of the record it points
                // to.
                _cachedInsert.IncreaseCounter();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateUpdate(DataRecord record, DataRecord partialUpdate)
        {
            _cachedUpdateBefore = null;
            _cachedUpdateAfter = null;
            DataIndexKey foreignBefore = record.GetForeignKeyValue(_specs);
            // The key is built twice, without and with partialUpdate, to see whether the update
            // changes the reference.
            DataIndexKey foreignAfter = record.GetForeignKeyValue(_specs, partialUpdate);
            // When the reference is unchanged, both caches stay null and BeforeUpdate does
            // nothing.
            if (!foreignBefore.Equals(foreignAfter))
            {
                ValidateUpdateChanges(foreignBefore, foreignAfter);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateUpdateChanges(DataIndexKey foreignBefore, DataIndexKey foreignAfter)
        {
            DataTable foreignTable = GetForeignTable();
            if (!foreignBefore.IsNull())
            {
                // The old target is only looked up, not required; if it is missing, nothing is
                // decremented later.
                foreignTable.TryGetRecord(foreignBefore, out _cachedUpdateBefore);
            }
            if (!foreignAfter.IsNull())
            {
                // Only the new target must exist; a missing one throws before any counter has
                // changed.
                if (!foreignTable.TryGetRecord(foreignAfter, out _cachedUpdateAfter))
                {
                    string msg = string.Format(Resources.DataForeignKeyForeignNotFound, _specs.Name);
                    throw new MemoryDbException(msg);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeUpdate()
        {
            if (_cachedUpdateBefore != null)
            {
                // Moves one count from the old target to the new one. For example, changing a
                // row's reference from A to B lowers A's counter by one and raises B's by one.
                _cachedUpdateBefore.DecreaseCounter();
            }
            if (_cachedUpdateAfter != null)
            {
                _cachedUpdateAfter.IncreaseCounter();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDelete(DataRecord record)
        {
            // can delete record
            DataTable foreignTable = GetForeignTable();
            DataIndexKey indexKey = record.GetForeignKeyValue(_specs);

            // if record has foreign key
            if (!indexKey.IsNull())
            {
                // record must exist
                if (foreignTable.TryGetRecord(indexKey, out DataRecord foreignRecord))
                {
                    // A referenced record that cannot be found is skipped rather than treated as
                    // an error.
                    foreignRecord.DecreaseCounter();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ValidateDropField(int fieldId)
        {
            // Any field listed in this key's Fields cannot be dropped while the key exists.
            if (FieldInUse(fieldId))
            {
                throw new MemoryDbException(Resources.DataForeignKeyDropFieldForeignKeyInUse);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FieldInUse(int fieldId)
        {
            foreach (int fkfieldId in _specs.Fields)
            {
                if (fieldId == fkfieldId)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rename(string newName)
        {
            IDatabaseSpecs databaseSpecs = _parent.Parent.Specs;
            string oldName = _specs.Name;
            // The new name is written into the live specs so that IsValid checks the whole
            // database with it; on failure the old name is put back before throwing.
            _specs.Name = newName;

            if (!databaseSpecs.IsValid(out string msg))
            {
                _specs.Name = oldName;
                throw new MemoryDbException(msg);
            }
        }

        #endregion
    }
}
