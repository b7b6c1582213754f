using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.MemoryDB.Storage
{
    /// <summary>
    /// Represents a set of records for internal data storage
    /// </summary>
    internal sealed class DataRecords
    {
        #region members

        private readonly DataTable _parent;
        private DataIndex _primaryKey;
        private readonly ITableSpecs _specs;

        #endregion

        #region construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRecords(DataTable parent, ITableSpecs specs)
        {
            _parent = parent;
            _specs = specs;
            // Uses the Specs property, which needs _specs assigned on the line above first.
            _primaryKey = new DataIndex(parent, CreatePrimaryKeyIndex(Specs.PrimaryKey));
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the owner of the current collection of records
        /// </summary>
        public DataTable Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _parent; }
        }

        /// <summary>
        /// Gets the primary key for the internal clustered index
        /// </summary>
        public DataIndex PrimaryKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _primaryKey; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _primaryKey = value; }
        }

        /// <summary>
        /// Gets the schema specifications for this collection of records
        /// </summary>
        public ITableSpecs Specs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _specs; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Finds the first record in the managed storage by the given key. Returns true if succeeded; otherwise false
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TryGetFirst(DataIndexKey key, out DataRecord record)
        {
            return _primaryKey.TryGetFirst(key, out record);
        }

        /// <summary>
        /// Gets all records allocated in the collection
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<DataRecord> GetAllRecords()
        {
            return _primaryKey.GetAllRecords();
        }

        /// <summary>
        /// Validates an insert against this set of records
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateInsert(DataRecord record)
        {
            _primaryKey.ValidateInsert(record);
        }

        /// <summary>
        /// Adds a record to ths list
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeInsert(DataRecord record)
        {
            _primaryKey.BeforeInsert(record);
        }

        /// <summary>
        /// Validates an update against the current set of records
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateUpdate(DataRecord record, DataRecord partialUpdate)
        {
            _primaryKey.ValidateUpdate(record, partialUpdate);
        }

        /// <summary>
        /// Updates the managed storage to allow an update over a record
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeUpdate(DataRecord record, DataRecord partialUpdate, ITableSpecs specs)
        {
            _primaryKey.BeforeUpdate(record, partialUpdate);
            record.EditFields(partialUpdate, specs);
        }

        /// <summary>
        /// Deletes a record physically from the managed storage
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDelete(DataRecord record)
        {
            _primaryKey.BeforeDelete(record);
        }

        /// <summary>
        /// Validates the deletion of a record in the current managed storage
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateDelete(DataRecord record)
        {
            // Deleting is refused while any other table still references this record.
            if (record.InboundForeignKeyCounter > 0)
            {
                throw new MemoryDbException("The record to delete has inbound references to it. Cannot delete.");
            }
        }

        /// <summary>
        /// Adds a new field to the managed storage
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddField(IFieldSpecs field)
        {
            ValidateAddField(field);
            // Specs are changed before defaults are written, so records must receive the defaults
            // right after.
            Specs.AddFieldSpecs(field);
            GenerateDefaultValues(field);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateAddField(IFieldSpecs field)
        {
            if (Specs.Fields.ContainsKey(field.Id))
            {
                throw new MemoryDbException("There is another field within the table with same Id.");
            }

            // Validation runs on copies of the database and table specs, so a failure leaves the
            // live schema unchanged.
            _parent.GenerateCopy(out IDatabaseSpecs database, out ITableSpecs table);
            table.AddFieldSpecs(field);

            DataTable.ValidateTable(database, table);
        }

        /// <summary>
        /// Sets the primary key for the managed storage
        /// </summary>
        /// <param name="specs"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPrimaryKey(IPrimaryKeySpecs specs)
        {
            ValidatePrimaryKey(specs);
            var indexSpecs = CreatePrimaryKeyIndex(specs);
            var index = new DataIndex(_parent, indexSpecs);

            // Every existing record is inserted into the new index before it replaces the old one,
            // so a failure here keeps the old primary key in place.
            foreach (var record in _primaryKey.GetAllRecords())
            {
                index.BeforeInsert(record);
            }

            _primaryKey = index;
            // A copy is stored so later changes by the caller to their specs object do not reach
            // the table.
            Specs.PrimaryKey = specs.GetCopy();
        }

        /// <summary>
        /// Modifies an existing field of the managed storage's table
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyField(IFieldSpecs specs)
        {
            ValidateModifyField(specs);
            ExecuteModifyField(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteModifyField(IFieldSpecs specs)
        {
            var id = specs.Id;
            // Removing then adding replaces the field spec under the same id.
            Specs.RemoveFieldSpecs(id);
            Specs.AddFieldSpecs(specs);
            // Existing values are not converted to a changed data type; only records without a
            // value get a default.
            GenerateDefaultValues(specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateDropField(int fieldId)
        {
            if (FieldInPrimaryKey(fieldId))
            {
                throw new MemoryDbException("Cannot drop a field required by the primary key.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void BeforeDropField(int fieldId)
        {
            // Only the schema entry is removed; record values are cleared separately through
            // DropFieldInRecords.
            Specs.RemoveFieldSpecs(fieldId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropFieldInRecords(int fieldId)
        {
            foreach (var record in GetAllRecords())
            {
                record.RemoveField(fieldId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FieldInPrimaryKey(int fieldId)
        {
            foreach (var field in Specs.PrimaryKey.Positions)
            {
                if (field.FieldId == fieldId)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateModifyField(IFieldSpecs specs)
        {
            _parent.GenerateCopy(out IDatabaseSpecs database, out ITableSpecs table);
            // The copied spec is replaced the same way ExecuteModifyField will do it, so
            // validation sees the final schema.
            table.RemoveFieldSpecs(specs.Id);
            table.AddFieldSpecs(specs);

            DataTable.ValidateTable(database, table);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidatePrimaryKey(IPrimaryKeySpecs specs)
        {
            _parent.GenerateCopy(out IDatabaseSpecs database, out ITableSpecs table);
            table.PrimaryKey = specs;

            DataTable.ValidateTable(database, table);
        }

        /// <summary>
        /// Generates the default values for the managed storage's records
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateDefaultValues(IFieldSpecs specs)
        {
            if (specs.AllowNulls == false)
            {
                // One default Cell instance is shared by all records.
                var value = DataRecord.GetDefaultValue(specs);
                var fieldId = specs.Id;
                foreach (var record in PrimaryKey.GetAllRecords())
                {
                    record.DefaultValue(fieldId, value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IIndexSpecs CreatePrimaryKeyIndex(IPrimaryKeySpecs specs)
        {
            var index = StructureFactory.CreateIndexSpecs();
            // The primary key index is unique and keeps the key positions and their sort
            // directions in order.
            index.Unique = true;
            index.Name = "Primary Key";

            foreach (var position in specs.Positions)
            {
                index.AppendPosition(position.FieldId, position.Descending);
            }

            return index;
        }

        #endregion
    }
}
