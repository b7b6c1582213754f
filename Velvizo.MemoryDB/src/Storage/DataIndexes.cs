/*
 * Holds every index of one table by index id and passes each insert, update and delete hook to all
 * of them in turn. A Validate call throws at the first index that rejects the record, before any
 * of the Before hooks change an index. The class also creates indexes: each one is checked against
 * copies of the specs, then registered, then filled from the table's current records. Indexes are
 * dropped, renamed and looked up by id.
 */
namespace Velvizo.MemoryDB.Storage
{
    using Velvizo.Database.Structure;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal sealed class DataIndexes
    {
        private readonly DataTable _parent;
        private readonly ITableSpecs _specs;
        private readonly Dictionary<int, DataIndex> _indexes;

        #region Properties

        public DataTable Parent { [MethodImpl(MethodImplOptions.NoInlining)]get => _parent; }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndexes(DataTable parent, ITableSpecs specs)
        {
            _indexes = new Dictionary<int, DataIndex>();
            _specs = specs;
            _parent = parent;

            // Builds one DataIndex for each index already in the table specs, under its spec id.
            LoadIndexes();
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadIndexes()
        {
            foreach (IIndexSpecs specs in _specs.Indexes.Values)
            {
                _indexes.Add(specs.Id, new DataIndex(Parent, specs));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateInsert(DataRecord record)
        {
            // Stops at the first index that throws; no index has changed yet, because validation
            // only reads.
            foreach (DataIndex index in _indexes.Values)
            {
                index.ValidateInsert(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeInsert(DataRecord record)
        {
            // Adds the record to every index with no unique check, so ValidateInsert for the same
            // record is expected to have passed.
            foreach (DataIndex index in _indexes.Values)
            {
                index.BeforeInsert(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateUpdate(DataRecord before, DataRecord partialUpdate)
        {
            foreach (DataIndex index in _indexes.Values)
            {
                index.ValidateUpdate(before, partialUpdate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeUpdate(DataRecord before, DataRecord partialUpdate)
        {
            foreach (DataIndex index in _indexes.Values)
            {
                index.BeforeUpdate(before, partialUpdate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDelete(DataRecord record)
        {
            foreach (DataIndex index in _indexes.Values)
            {
                index.BeforeDelete(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CreateIndex(IIndexSpecs specs)
        {
            // Validation comes first and works on copies, so a rejected index leaves the live
            // specs and the map unchanged.
            ValidateCreateIndex(specs);
            ExecuteCreateIndex(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateCreateIndex(IIndexSpecs specs)
        {
            // validate metadata
            if (_indexes.ContainsKey(specs.Id))
            {
                string msg = string.Format(Resources.DataIndexCreateTableAlreadyExist, Parent.Specs.Name, specs.Id);
                throw new MemoryDbException(msg);
            }
            // The new index is added to copies of the database and table specs, so ValidateTable
            // can judge it as if it had already been created.
            Parent.GenerateCopy(out IDatabaseSpecs databaseSpecs, out ITableSpecs tableSpecs);
            tableSpecs.AddIndexSpecs(specs);
            DataTable.ValidateTable(databaseSpecs, tableSpecs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteCreateIndex(IIndexSpecs specs)
        {
            // From here on the changes are live: first the specs, then the map, then the fill.
            Parent.Specs.AddIndexSpecs(specs);
            DataIndex newOne = new DataIndex(Parent, specs);
            _indexes.Add(specs.Id, newOne);
            // create index and fill it with current records
            foreach (DataRecord record in Parent.Records.GetAllRecords())
            {
                // Each existing record is added with no unique check; for example, a table with 10
                // records yields an index holding 10 entries.
                newOne.BeforeInsert(record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropIndex(int indexId)
        {
            // Removing an id that is not in the map does nothing.
            _indexes.Remove(indexId);
            Parent.Specs.RemoveIndexSpecs(indexId);
            // can delete index even if unique constraint rises error on existing set of records
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateDropField(int fieldId)
        {
            foreach (DataIndex index in _indexes.Values)
            {
                index.ValidateDropField(fieldId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameIndex(int indexId, string newName)
        {
            // An unknown id makes the indexer throw KeyNotFoundException, not the
            // MemoryDbException that GetIndex throws.
            _indexes[indexId].Rename(newName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetIndex(int indexId, out DataIndex index)
        {
            return _indexes.TryGetValue(indexId, out index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndex GetIndex(int indexId)
        {
            // Throws MemoryDbException for an unknown id; TryGetIndex is the form that returns
            // false instead.
            if (!_indexes.ContainsKey(indexId))
            {
                throw new MemoryDbException(Resources.DataIndexIndexNotFound);
            }
            return _indexes[indexId];
        }

        #endregion
    }
}
