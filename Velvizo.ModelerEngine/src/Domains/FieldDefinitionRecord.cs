/*
 * Describes a field's data type: its storage type, length, decimals, display format and, for
 * category fields, an ordered list of allowed value/text pairs. Records are checked with Validate,
 * compared and copied in memory, and read from or written to two solution tables inside a
 * transaction. One table holds one row per field definition, and the other holds one row per
 * category value keyed by the field definition id. Saving an existing record rewrites the
 * definition row, deletes all its category rows and inserts the current list again with positions
 * counting from 1. Loading reads category rows only when the stored flag marks the field as a
 * category.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Domains
{
    //////////////////////////////////////////////////////////////////////////////
    [DataContract]
    [Serializable]
    public sealed class FieldDefinitionRecord
    {
        //----------------------------------------------------------------------------
        [DataMember]
        public DBDataTypes DataType { get; set; }

        //----------------------------------------------------------------------------
        [DataMember]
        public int MaxLen { get; set; }

        //----------------------------------------------------------------------------
        [DataMember]
        public int Decimals { get; set; }

        //----------------------------------------------------------------------------
        [DataMember]
        public string? Format { get; set; }

        //----------------------------------------------------------------------------
        [DataMember]
        public bool IsCategory { get; set; }

        //----------------------------------------------------------------------------
        [DataMember]
        public List<CategoryValue> CategoryValues { get; private set; }

        //----------------------------------------------------------------------------
        public bool IsEqualTo(FieldDefinitionRecord other)
        {
            // Category values are compared position by position, so the same values in another
            // order make the records unequal. Format uses string value equality, with two nulls
            // counting as equal.
            return other is not null &&
              DataType == other.DataType &&
              MaxLen == other.MaxLen &&
              Decimals == other.Decimals &&
              Format == other.Format &&
              IsCategory == other.IsCategory &&
              SameCategoryValues(other);
        }

        //----------------------------------------------------------------------------
        public void CopyFrom(FieldDefinitionRecord other)
        {
            DataType = other.DataType;
            Decimals = other.Decimals;
            Format = other.Format;
            IsCategory = other.IsCategory;
            MaxLen = other.MaxLen;
            // Values are appended to whatever this list already holds. GetCopy calls this on a new
            // record, whose list starts empty, so the copy gets the same entries in the same
            // order.
            foreach (CategoryValue cat in other.CategoryValues)
                CategoryValues.Add(cat);
        }

        //----------------------------------------------------------------------------
        public FieldDefinitionRecord GetCopy()
        {
            var ret = new FieldDefinitionRecord();
            ret.CopyFrom(this);
            return ret;
        }

        //----------------------------------------------------------------------------
        private bool SameCategoryValues(FieldDefinitionRecord other)
        {
            // Different counts end the check early, which also keeps the indexed loop below within
            // the other list's range.
            if (CategoryValues.Count != other.CategoryValues.Count)
                return false;

            for (int i = 0; i < CategoryValues.Count; i++)
            {
                if (!CategoryValues[i].IsEqualTo(other.CategoryValues[i]))
                    return false;
            }
            return true;
        }

        //----------------------------------------------------------------------------
        public FieldDefinitionRecord()
        {
            CategoryValues = new List<CategoryValue>();
        }

        //----------------------------------------------------------------------------
        public bool Validate(out string errorMessage)
        {
            // Checks run in a fixed order and the first failure sets the message, so a record with
            // several problems reports only the earliest one.
            if (MaxLen < 0)
            {
                errorMessage = Resource.Msg00007;
                return false;
            }
            if (IsCategory && CategoryValues.Count == 0)
            {
                errorMessage = Resource.Msg00008;
                return false;
            }
            // A text field needs a positive length; other types may keep MaxLen at 0.
            if (DataType == DBDataTypes.DBTypeString && MaxLen == 0)
            {
                errorMessage = Resource.Msg00009;
                return false;
            }
            // Decimals must fit within the length: MaxLen 10 with Decimals 2 passes and MaxLen 2
            // with Decimals 3 fails. A field with MaxLen 0 can only have Decimals 0.
            if (Decimals < 0 || Decimals > MaxLen)
            {
                errorMessage = Resource.Msg00010;
                return false;
            }
            // The duplicate check runs even when IsCategory is false, over whatever values the
            // list holds.
            if (!ValidateCategoryValues(out errorMessage))
                return false;

            errorMessage = "";
            return true;
        }

        //----------------------------------------------------------------------------
        public bool ValidateCategoryValues(out string errorMessage)
        {
            // Duplicates are found by the exact Value string with the default comparer, so values
            // differing only in case count as distinct; Text is not checked.
            var values = new HashSet<string>();
            foreach (CategoryValue cat in CategoryValues)
            {
                if (values.Contains(cat.Value))
                {
                    errorMessage = Resource.Msg00022;
                    return false;
                }
                values.Add(cat.Value);
            }
            errorMessage = "";
            return true;
        }

        //////////////////////////////////////////////////////////////////////////////
        private Dictionary<int, Cell> BuildValues()
        {
            // Keys are column numbers of the field definition table. Column 1, the id, is left out
            // here and added only by SaveUpdate, while SaveAsNewRecord receives the id from
            // Insert.
            return new Dictionary<int, Cell>()
            {
                { 2, (int)DataType },
                { 3, MaxLen },
                { 4, Decimals },
                { 5, Format },
                { 6, IsCategory }
            };
        }

        //----------------------------------------------------------------------------
        internal void SaveUpdate(ITransaction tx, long fieldDefinitionId)
        {
            var values = BuildValues();
            values.Add(1, fieldDefinitionId);

            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FieldDefinition);
            tx.GetTable(tableId).Editor.Update(values);
            // Deleting every category row for this id before reinserting keeps positions
            // consecutive from 1 and drops values removed from the list.
            ClearCategoryValues(tx, fieldDefinitionId);
            SaveCategoryValues(tx, fieldDefinitionId);
        }

        //----------------------------------------------------------------------------
        private void ClearCategoryValues(ITransaction tx, long fieldDefinitionId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.CategoryValue);
            var keys = new Dictionary<int, Cell> { { 1, fieldDefinitionId } };
            tx.GetTable(tableId).Editor.Delete(keys);
        }

        //----------------------------------------------------------------------------
        internal long SaveAsNewRecord(ITransaction tx)
        {
            var values = BuildValues();

            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FieldDefinition);
            // Category rows need the id produced by this insert, so they can only be written after
            // it.
            tx.GetTable(tableId).Editor.Insert(values, out long fieldDefinitionId);
            SaveCategoryValues(tx, fieldDefinitionId);

            return fieldDefinitionId;
        }

        //----------------------------------------------------------------------------
        private void SaveCategoryValues(ITransaction tx, long fieldDefinitionId)
        {
            // Positions are 1-based: a list of three values is stored at positions 1, 2 and 3.
            for (int i = 1; i <= CategoryValues.Count; i++)
            {
                CategoryValue value = CategoryValues[i - 1];
                InsertCategoryValue(tx, fieldDefinitionId, i, value);
            }
        }

        //----------------------------------------------------------------------------
        private void InsertCategoryValue(ITransaction tx, long fieldDefinitionId, int position, CategoryValue value)
        {
            var values = new Dictionary<int, Cell>
            {
                { 1, fieldDefinitionId },
                { 2, position },
                { 3, value.Value },
                { 4, value.Text }
            };

            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.CategoryValue);
            tx.GetTable(tableId).Editor.Insert(values, out long _);
        }

        //----------------------------------------------------------------------------
        internal static FieldDefinitionRecord GetFromSolution(IConnection db, int fieldDefId)
        {
            int dataType;
            int maxLen;
            int decimals;
            string format;
            bool isCategory;

            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FieldDefinition);
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddFieldRange(1, 6);
                cursor.Specs.AddEqualCondition(1, fieldDefId);
                cursor.Open();
                // Passes a message naming the requested id to CursorNextRequired when advancing to
                // the single expected row.
                CommonTools.CursorNextRequired(cursor, "Unexpected empty field list result [{0}]!", fieldDefId);
                cursor.Read(2, out dataType);
                cursor.Read(3, out maxLen);
                cursor.Read(4, out decimals);
                cursor.Read(5, out format);
                cursor.Read(6, out isCategory);
                var record = new FieldDefinitionRecord()
                {
                    DataType = (DBDataTypes)dataType,
                    MaxLen = maxLen,
                    Decimals = decimals,
                    Format = format,
                    IsCategory = isCategory
                };
                // Category rows are read only when the stored flag is set, so a non-category field
                // comes back with an empty list even if rows exist for it.
                if (isCategory)
                    record.LoadCategoryValues(db, fieldDefId);
                return record;
            }
        }

        //----------------------------------------------------------------------------
        private void LoadCategoryValues(IConnection db, int fieldDefId)
        {
            // Replaces the list rather than appending to it, so calling this on a record that
            // already holds values does not duplicate them.
            CategoryValues = new List<CategoryValue>();
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.CategoryValue);
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                cursor.Specs.AddFieldRange(1, 4);
                cursor.Specs.AddEqualCondition(1, fieldDefId);
                cursor.Open();
                while (cursor.Next())
                {
                    string value;
                    string text;
                    // Only value and text are read; the stored position in column 2 is not used,
                    // so the order comes from the cursor.
                    cursor.Read(3, out value);
                    cursor.Read(4, out text);
                    var catValue = new CategoryValue(value, text);
                    CategoryValues.Add(catValue);
                }
            }
        }

        //----------------------------------------------------------------------------
        public string TypeDescription()
        {
            var ret = new System.Text.StringBuilder();
            ret.Append(DataTypeName(DataType));
            // Length and decimals are shown only when set. NUMERIC with MaxLen 10 and Decimals 2
            // gives "NUMERIC (10,2)", TEXT with MaxLen 50 gives "TEXT (50)", and BOOL with MaxLen
            // 0 gives just "BOOL".
            if (MaxLen > 0)
            {
                ret.Append(" (");
                // Numbers are formatted with the current UI culture.
                ret.Append(MaxLen.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                if (Decimals > 0)
                {
                    ret.Append(",");
                    ret.Append(Decimals.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                }
                ret.Append(")");
            }
            return ret.ToString();
        }

        //----------------------------------------------------------------------------
        public static string DataTypeName(DBDataTypes dataType)
        {
            switch (dataType)
            {
                case DBDataTypes.DBTypeBool:
                    return "BOOL";
                case DBDataTypes.DBTypeDate:
                    return "DATE";
                case DBDataTypes.DBTypeInstant:
                    return "DATE TIME";
                case DBDataTypes.DBTypeNumeric:
                    return "NUMERIC";
                case DBDataTypes.DBTypeBinary:
                    return "RAW";
                case DBDataTypes.DBTypeString:
                    return "TEXT";
                default:
                    // Any type outside the six named ones is passed, with the enum's default
                    // value, to Cell.CheckExpectedValue before the fallback name is returned.
                    Cell.CheckExpectedValue(default(DBDataTypes), dataType);
                    return "UNKOWN";
            }
        }
    }
}
