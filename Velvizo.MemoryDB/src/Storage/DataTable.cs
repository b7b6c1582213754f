/*
 * Holds the data of one table as three parts built from its specs, records, indexes and foreign
 * keys, plus a per-table autonumber counter. Insert, Update, Delete and DropField run a validation
 * pass over the parts before any execution pass, so a rejected operation fails before any part is
 * modified. Operations that concern one part, such as field, index and foreign key changes, are
 * forwarded to that part. A back-reference to the owning DataStorage gives access to the whole
 * database specs for building what-if copies that are checked with ValidateTable.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;

namespace Velvizo.MemoryDB.Storage
{
    internal sealed class DataTable
    {
        //Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DataStorage _parent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITableSpecs _specs;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DataRecords _records;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DataIndexes _indexes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DataForeignKeys _foreignKeys;
        /// <summary>
        /// Last number handed out by Numerate; its value only counts once _serializerStarted is
        /// true, because 0 is also the initial value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _serializer;

        //Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable(DataStorage parent, ITableSpecs specs)
        {
            _parent = parent;
            _specs = specs;
            _records = new DataRecords(this, specs);
            _indexes = new DataIndexes(this, specs);
            _foreignKeys = new DataForeignKeys(this, specs);
            // The counter starts at 0 and not started; the first Numerate call replaces it with
            // the caller's start value.
            Serializer = 0;
            _serializerStarted = false;
        }

        //Methods

        private bool _serializerStarted;

        public DataStorage Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _parent;
        }

        public ITableSpecs Specs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _specs;
        }

        public DataRecords Records
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _records;
        }

        public DataIndexes Indexes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _indexes;
        }

        public DataForeignKeys ForeignKeys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _foreignKeys;
        }

        public long Serializer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _serializer;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => _serializer = value;
        }

        #region Data Manipulation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetRecord(DataIndexKey key, out DataRecord record)
        {
            return Records.TryGetFirst(key, out record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(DataRecord record)
        {
            // Defaults are filled in before validation so every validator and the index, foreign
            // key and record updates see the complete record.
            record.PopulateDefaultValues(Specs);
            // All three validators run before any BeforeInsert, so a record rejected by records,
            // indexes or foreign keys leaves every part unchanged.
            ValidateInsert(record);
            ExecuteInsert(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropFieldInRecords(int fieldId)
        {
            // Forwards straight to the records, with none of the index and foreign key checks that
            // DropField performs.
            Records.DropFieldInRecords(fieldId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateInsert(DataRecord record)
        {
            Indexes.ValidateInsert(record);
            ForeignKeys.ValidateInsert(record);
            Records.ValidateInsert(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteInsert(DataRecord record)
        {
            // Indexes are updated before the record itself is added; the foreign key step takes no
            // record.
            Indexes.BeforeInsert(record);
            ForeignKeys.BeforeInsert();
            Records.BeforeInsert(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(DataRecord record, DataRecord partialUpdate)
        {
            // Same two-pass order as Insert, but no default values are populated;
            // Records.BeforeUpdate is the only step that also receives the table specs.
            ValidateUpdate(record, partialUpdate);
            ExecuteUpdate(record, partialUpdate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateUpdate(DataRecord record, DataRecord partialUpdate)
        {
            Indexes.ValidateUpdate(record, partialUpdate);
            ForeignKeys.ValidateUpdate(record, partialUpdate);
            Records.ValidateUpdate(record, partialUpdate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteUpdate(DataRecord record, DataRecord partialUpdate)
        {
            Indexes.BeforeUpdate(record, partialUpdate);
            ForeignKeys.BeforeUpdate();
            Records.BeforeUpdate(record, partialUpdate, Specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(DataRecord record)
        {
            ValidateDelete(record);
            ExecuteDelete(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateDelete(DataRecord record)
        {
            // Only the records part validates a delete, although indexes, foreign keys and records
            // all act on it in ExecuteDelete.
            Records.ValidateDelete(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteDelete(DataRecord record)
        {
            Indexes.BeforeDelete(record);
            ForeignKeys.BeforeDelete(record);
            Records.BeforeDelete(record);
        }

        /// <summary>
        /// Example with autonumberStart 100: the first call returns 100, later calls return 101,
        /// 102 and so on, and the argument is ignored after the first call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long Numerate(long autonumberStart)
        {
            if (_serializerStarted)
            {
                Serializer++;
            }
            else
            {
                _serializerStarted = true;
                Serializer = autonumberStart;
            }
            return Serializer;
        }

        #endregion

        #region Fields

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddField(IFieldSpecs field)
        {
            // Added and modified fields go straight to the records, with no table-level validation
            // step.
            Records.AddField(field);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyField(IFieldSpecs specs)
        {
            Records.ModifyField(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropField(int fieldId)
        {
            // Records, indexes and foreign keys may each reject the drop; once all accept, only
            // the records part changes.
            ValidateDropField(fieldId);
            ExecuteDropField(fieldId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateDropField(int fieldId)
        {
            Records.ValidateDropField(fieldId);
            Indexes.ValidateDropField(fieldId);
            ForeignKeys.ValidateDropField(fieldId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteDropField(int fieldId)
        {
            Records.BeforeDropField(fieldId);
        }

        #endregion

        #region Indexes

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPrimaryKey(IPrimaryKeySpecs specs)
        {
            // The primary key is handled by the records part, not by Indexes.
            Records.SetPrimaryKey(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateIndex(IIndexSpecs specs)
        {
            Indexes.CreateIndex(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropIndex(int indexId)
        {
            Indexes.DropIndex(indexId);
        }

        #endregion

        #region ForeignKeys

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateForeignKey(IForeignKeySpecs specs)
        {
            ForeignKeys.CreateForeignKey(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropForeignKey(int fkId)
        {
            // The foreign key specs are looked up from the table specs by ID and the whole specs
            // object is passed on.
            IForeignKeySpecs specs = Specs.ForeignKeys[fkId];
            ForeignKeys.DropForeignKey(specs);
        }

        #endregion

        #region WhatIf

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameIndex(int indexId, string newName)
        {
            // Renames forward directly to the owning part with no validation at this level.
            Indexes.RenameIndex(indexId, newName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameForeignKey(int foreignKeyId, string newName)
        {
            ForeignKeys.RenameForeignKey(foreignKeyId, newName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateCopy(out IDatabaseSpecs copy, out ITableSpecs table)
        {
            // The whole database specs are copied and this table's entry is taken from the copy,
            // so a caller can change it and run ValidateTable without touching the live specs.
            copy = Parent.Specs.GetCopy();
            table = copy.Tables[Specs.Id];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateTable(IDatabaseSpecs copy, ITableSpecs table)
        {
            // Validity is judged in the context of the copied database specs, and the message from
            // IsValid becomes the MemoryDbException text.
            if (!table.IsValid(copy, out string errorMessage))
            {
                throw new MemoryDbException(errorMessage);
            }
        }

        #endregion
    }
}
