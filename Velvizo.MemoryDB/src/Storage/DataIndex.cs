/*
 * Maintains one table index. It builds a key from a record's values at the positions listed in the
 * index specs, and keeps each record in an IndexSet under that key. ValidateInsert and
 * ValidateUpdate only read, and throw when a unique index would get a duplicate key. BeforeInsert,
 * BeforeUpdate and BeforeDelete change the set. Lookups by key, full scans and key ranges go
 * straight to the IndexSet.
 */
namespace Velvizo.MemoryDB.Storage
{
    using Velvizo.Database.Structure;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Velvizo.Extensibility.Operation;

    internal sealed class DataIndex
    {
        private readonly DataTable _parent;
        private readonly IIndexSpecs _specs;
        /// <summary>
        /// Key-to-record storage, built from the same specs as this index.
        /// </summary>
        private readonly IndexSet _index;

        #region Properties

        public DataTable Parent { [MethodImpl(MethodImplOptions.NoInlining)] get => _parent; }

        public IIndexSpecs Specs { [MethodImpl(MethodImplOptions.NoInlining)] get => _specs; }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndex(DataTable parent, IIndexSpecs specs)
        {
            _parent = parent;
            _specs = specs;
            _index = new IndexSet(specs);
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateInsert(DataRecord record)
        {
            DataIndexKey key = BuildIndexKey(record);
            // Non-unique indexes accept any key, so only a unique index checks whether the key is
            // already present.
            if (Specs.Unique && _index.ContainsIndexKey(key))
            {
                string msg = string.Format(Resources.DataIndexViolateUniqueConstraint, Specs.Name);
                throw new MemoryDbException(msg);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeInsert(DataRecord record)
        {
            DataIndexKey key = BuildIndexKey(record);
            // No unique check is made here; this step expects ValidateInsert to have passed for
            // the same record.
            _index.Add(key, record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDelete(DataRecord record)
        {
            DataIndexKey key = BuildIndexKey(record);
            // The key is rebuilt from the record's current values to find the entry to remove.
            _index.Remove(key, record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateUpdate(DataRecord before, DataRecord partialUpdate)
        {
            // is index changed?
            if (Specs.Unique)
            {
                DataIndexKey keyBefore = BuildIndexKey(before);
                DataIndexKey keyAfter = BuildIndexKey(before, partialUpdate);
                // if key was modified, must not exist on index
                if (!keyBefore.IsEqualTo(keyAfter) && _index.ContainsIndexKey(keyAfter))
                {
                    string msg = string.Format(Resources.DataIndexViolateUniqueConstraint, Specs.Name);
                    throw new MemoryDbException(msg);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeUpdate(DataRecord before, DataRecord partialUpdate)
        {
            // is index changed?
            DataIndexKey keyBefore = BuildIndexKey(before);
            DataIndexKey keyAfter = BuildIndexKey(before, partialUpdate);
            // if key was modified
            if (keyBefore != keyAfter)
            {
                // The same record object moves from the old key to the new one, so it is indexed
                // under the values it will have once the update is applied.
                _index.Remove(keyBefore, before);
                _index.Add(keyAfter, before);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetFirst(DataIndexKey key, out DataRecord record)
        {
            return _index.TryGetFirst(key, out record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<DataRecord> GetAllRecords()
        {
            return _index.GetAllRecords();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<DataRecord> GetRangeRecords(DataIndexKey start, DataIndexKey end)
        {
            // Returns an enumerator, not an enumerable, over the records from start to end as the
            // IndexSet defines that range.
            return _index.GetRangeRecords(start, end);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateDropField(int fieldId)
        {
            // A field used at any position of the index cannot be dropped.
            if (FieldInIndex(fieldId))
            {
                throw new MemoryDbException(Resources.DataIndexDropFieldIndexInUse);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rename(string newName)
        {
            string oldName = Specs.Name;
            // Written to the live specs so that the table's IsValid check against the database
            // specs sees the new name; the old name is restored before the throw.
            Specs.Name = newName;

            if (!Parent.Specs.IsValid(Parent.Parent.Specs, out string msg))
            {
                Specs.Name = oldName;
                throw new MemoryDbException(msg);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataIndexKey BuildIndexKey(DataRecord record)
        {
            // One cell per index position, in position order. For example, positions on fields 4
            // and 2 give the key (value of field 4, value of field 2).
            int length = Specs.Positions.Count;
            Cell[] cells = new Cell[length];
            for (int i = 0; i < length; i++)
            {
                var position = Specs.Positions[i];
                int fieldId = position.FieldId;
                cells[i] = record.GetFieldValue(fieldId);
            }
            return new DataIndexKey(cells);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataIndexKey BuildIndexKey(DataRecord before, DataRecord partialUpdate)
        {
            int length = Specs.Positions.Count;
            Cell[] cells = new Cell[length];
            for (int i = 0; i < length; i++)
            {
                var position = Specs.Positions[i];
                int fieldId = position.FieldId;
                // Fields present in partialUpdate take the place of stored values. For example,
                // with positions on fields 4 and 2 and only field 2 in the update, the key is
                // (stored field 4, new field 2).
                if (partialUpdate.TryGetFieldValue(fieldId, out Cell cell))
                {
                    cells[i] = cell;
                }
                else
                {
                    cells[i] = before.GetFieldValue(fieldId);
                }
            }
            return new DataIndexKey(cells);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FieldInIndex(int fieldId)
        {
            foreach (IIndexPositionSpecs position in Specs.Positions)
            {
                if (position.FieldId == fieldId)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
