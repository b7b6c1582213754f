using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.MemoryDB.Storage
{
    /// <summary>
    /// Represents a record with field values
    /// </summary>
    internal sealed class DataRecord
    {
        #region members

        private readonly Dictionary<int, Cell> _values;

        #endregion

        #region construction

        /// <summary>
        /// Creates a new record instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRecord()
        {
            _values = new Dictionary<int, Cell>();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets how many other tables are referencing this record
        /// </summary>
        public int InboundForeignKeyCounter { get; private set; }

        #endregion

        #region public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRecord GetCopy()
        {
            // Cells are copied by reference into a new dictionary, so editing fields of the copy
            // leaves the original's field set untouched.
            var copy = new DataRecord
            {
                InboundForeignKeyCounter = InboundForeignKeyCounter,
            };

            foreach (var item in _values)
            {
                copy._values.Add(item.Key, item.Value);
            }

            return copy;
        }

        /// <summary>
        /// Modifies the value of a field inside the record
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EditField(int fieldId, Cell value, ITableSpecs specs)
        {
            // The old value is removed first because Dictionary.Add throws when the key already
            // exists.
            RemoveField(fieldId);

            // The field id must exist in the table specs, otherwise the lookup throws.
            var fieldSpecs = specs.Fields[fieldId];
            _values.Add(fieldId, ForcedDataType(value, fieldSpecs));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Cell ForcedDataType(Cell value, IFieldSpecs specs)
        {
            // Values already of the right type, and nulls, are stored as they are without
            // conversion.
            if (IsCorrectDataType(value, specs))
            {
                return value;
            }

            switch (specs.DataType)
            {
                case DBDataTypes.DBTypeBinary:
                    return (byte[])value;

                case DBDataTypes.DBTypeBool:
                    return (bool)value;

                case DBDataTypes.DBTypeDate:
                case DBDataTypes.DBTypeInstant:
                    return (DateTime)value;

                case DBDataTypes.DBTypeNumeric:
                    // A decimal field with no decimal places is stored as a long, so 3.7 would go
                    // through the Cell conversion to long.
                    if (specs.Decimals > 0)
                    {
                        return (decimal)value;
                    }
                    else
                    {
                        return (long)value;
                    }

                case DBDataTypes.DBTypeString:
                    return (string)value;

                default:
                    // Any type not listed above must be Time; the check rejects other types before
                    // the TimeSpan conversion.
                    Cell.CheckExpectedValue(DBDataTypes.DBTypeTime, specs.DataType);
                    return (TimeSpan)value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsCorrectDataType(Cell value, IFieldSpecs specs)
        {
            if (value is null || value.Type == CellDataTypeEnum.DataTypeNone)
            {
                return true;
            }

            switch (specs.DataType)
            {
                case DBDataTypes.DBTypeBinary:
                    return value.Type == CellDataTypeEnum.DataTypeBinary;

                case DBDataTypes.DBTypeBool:
                    return value.Type == CellDataTypeEnum.DataTypeBool;

                case DBDataTypes.DBTypeDate:
                case DBDataTypes.DBTypeInstant:
                    return value.Type == CellDataTypeEnum.DataTypeDateTime;

                case DBDataTypes.DBTypeNumeric:
                    // Any numeric cell counts as correct for Decimal, so integers are not
                    // converted for fields with decimals.
                    return value.IsNumeric;

                case DBDataTypes.DBTypeString:
                    return value.Type == CellDataTypeEnum.DataTypeString;

                default:
                    Cell.CheckExpectedValue(DBDataTypes.DBTypeTime, specs.DataType);
                    return value.Type == CellDataTypeEnum.DataTypeTimeSpan;
            }
        }

        /// <summary>
        /// Removes the value for a field from the record
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveField(int fieldId)
        {
            _values.Remove(fieldId);
        }

        /// <summary>
        /// Modifies fields in the current record from a partial update
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EditFields(DataRecord partialRecord, ITableSpecs specs)
        {
            // Only fields present in the partial record are changed; absent fields keep their
            // current values.
            foreach (var item in partialRecord._values)
            {
                EditField(item.Key, item.Value, specs);
            }
        }

        /// <summary>
        /// Gets a key from the current record given a set of foreign key specs
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndexKey GetForeignKeyValue(IForeignKeySpecs specs)
        {
            var values = new Cell[specs.Fields.Count];
            for (int i = 0; i < specs.Fields.Count; i++)
            {
                var fieldId = specs.Fields[i];
                values[i] = GetFieldValue(fieldId);
            }
            return new DataIndexKey(values);
        }

        /// <summary>
        /// Gets a key from the current record given a set of foreign key specs and a local partial update
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndexKey GetForeignKeyValue(IForeignKeySpecs specs, DataRecord partialUpdate)
        {
            var values = new Cell[specs.Fields.Count];
            for (int i = 0; i < specs.Fields.Count; i++)
            {
                var fieldId = specs.Fields[i];
                if (partialUpdate.TryGetFieldValue(fieldId, out Cell value))
                {
                    values[i] = value;
                }
                else
                {
                    // As in the overload above, a field the record has no value for yields null.
                    values[i] = GetFieldValue(fieldId);
                }
            }
            return new DataIndexKey(values);
        }
        
        /// <summary>
        /// Returns the value of a particular field by id
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell GetFieldValue(int fieldId)
        {
            if (_values.TryGetValue(fieldId, out Cell value))
            {
                return value;
            }
            // An absent field reads as null, the same as a stored null.
            return null;
        }

        /// <summary>
        /// Tries to get the value of a particular field
        /// </summary>
        /// <param name="fieldId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetFieldValue(int fieldId, out Cell value)
        {
            return _values.TryGetValue(fieldId, out value);
        }

        /// <summary>
        /// Increments the counter for references to this record from other tables
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncreaseCounter()
        {
            InboundForeignKeyCounter++;
        }

        /// <summary>
        /// Decreases the counter for references to this record from other tables
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DecreaseCounter()
        {
            // The counter is not checked against zero here, so unmatched calls can make it
            // negative.
            InboundForeignKeyCounter--;
        }

        /// <summary>
        /// Sets a default value for fields that don't allow nulls and aren't set
        /// </summary>
        /// <param name="specs"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateDefaultValues(ITableSpecs specs)
        {
            foreach (var field in specs.Fields.Values)
            {
                if (!field.AllowNulls)
                {
                    var id = field.Id;
                    var current = GetFieldValue(id);
                    // Fields stored as null or absent both get a default; nullable fields are left
                    // as they are.
                    if (current == null)
                    {
                        EditField(field.Id, GetDefaultValue(field), specs);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Cell GetDefaultValue(IFieldSpecs field)
        {
            switch (field.DataType)
            {
                case DBDataTypes.DBTypeBinary:
                    return new byte[0];

                case DBDataTypes.DBTypeBool:
                    return false;

                case DBDataTypes.DBTypeDate:
                case DBDataTypes.DBTypeInstant:
                    // Dates default to 1 January 1900 rather than DateTime.MinValue.
                    return new DateTime(1900, 1, 1);

                case DBDataTypes.DBTypeNumeric:
                    // Decimal fields default to the integer zero whatever their decimal places.
                    return 0;

                case DBDataTypes.DBTypeString:
                    return string.Empty;

                default:
                    Cell.CheckExpectedValue(DBDataTypes.DBTypeTime, field.DataType);
                    return new TimeSpan();
            }
        }

        /// <summary>
        /// Sets a default value for the given field, if it doesn't exist already
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DefaultValue(int fieldId, Cell value)
        {
            // Existing values, including stored nulls, are kept; only records lacking the field
            // get the default.
            if (_values.ContainsKey(fieldId))
            {
                return;
            }

            _values.Add(fieldId, value);
        }

        #endregion
    }
}
