/*
 * Assembles a TableInfo in memory from explicit calls instead of loading it with TableInfoReader,
 * and the result can then be passed to TableInfoSpecs in the same way. Fields, indexes and foreign
 * keys are keyed by their own numbers. Each Add...Position call must come after the Add call that
 * created its index or key. The order of the position calls fixes the order of the positions.
 */
using Velvizo.ModelerEngine.Domains;
using Velvizo.Extensibility.Operation;

namespace Velvizo.ModelerEngine.Tables
{
    public sealed class TableInfoBuilder
    {
        public TableInfo TableInfo { get; }

        public TableInfoBuilder()
        {
            TableInfo = new TableInfo();
        }

        /// <summary>
        /// Wraps an existing TableInfo, so later calls add to it rather than to an empty one.
        /// </summary>
        public TableInfoBuilder(TableInfo info)
        {
            TableInfo = info;
        }

        /// <summary>
        /// Defines a field with its own FieldDefinitionRecord rather than a domain; TableInfoSpecs
        /// reads DataType, MaxLen and Decimals from this record whenever DomainId is null.
        /// </summary>
        public void AddFieldSelf(int fieldNbr, string name, DBDataTypes dataType, int maxLen, int decimals, string format, bool isCategory, bool allowNulls, bool autoNumber, int autoStart)
        {
            FieldDefinitionRecord def = new FieldDefinitionRecord
            {
                DataType = dataType,
                MaxLen = maxLen,
                Decimals = decimals,
                Format = format,
                IsCategory = isCategory,
            };
            TableInfo.FieldInfo fi = new TableInfo.FieldInfo
            {
                FieldNbr = fieldNbr,
                Name = name,
                FieldDefinition = def,
                AllowNulls = allowNulls,
                AutoNumber = autoNumber,
                AutoStart = autoStart,
            };
            TableInfo.Fields.Add(fieldNbr, fi);
        }

        public void AddFieldSelf(int fieldNbr, string name, DBDataTypes dataType, int maxLen, int decimals)
        {
            AddFieldSelf(fieldNbr, name, dataType, maxLen, decimals, "", false, false, false, 0);
        }

        /// <summary>
        /// Creates a numeric autonumber field with zero decimals, no nulls, no format and no
        /// category, numbered from autonumberStart.
        /// </summary>
        public void AddAutonumeric(int fieldNbr, string name, int maxLen, int autonumberStart)
        {
            AddFieldSelf(fieldNbr, name, DBDataTypes.DBTypeNumeric, maxLen, 0, "", false, false, true, autonumberStart);
        }

        /// <summary>
        /// Leaves FieldDefinition unset; a domain field gets its data type, length and decimals
        /// later, when TableInfoSpecs looks up DomainId in the database.
        /// </summary>
        public void AddFieldDomain(int fieldNbr, string name, long domainId, bool allowNulls, bool autoNumber, int autoStart)
        {
            TableInfo.FieldInfo fi = new TableInfo.FieldInfo
            {
                FieldNbr = fieldNbr,
                Name = name,
                DomainId = domainId,
                AllowNulls = allowNulls,
                AutoNumber = autoNumber,
                AutoStart = autoStart,
            };
            TableInfo.Fields.Add(fieldNbr, fi);
        }

        /// <summary>
        /// Works only for a field added with AddFieldSelf, because a domain field has no
        /// FieldDefinition to hold the values.
        /// </summary>
        public void AddCategoryValue(int fieldNbr, string value, string text)
        {
            TableInfo.Fields[fieldNbr].FieldDefinition.CategoryValues.Add(new CategoryValue(value, text));
        }

        public void AddPrimaryKeyPosition(int fieldNbr)
        {
            TableInfo.PrimaryKeyPositions.Add(fieldNbr);
        }

        public void AddIndex(int indexNbr, string name, bool unique)
        {
            TableInfo.Indexes.Add(indexNbr, new TableInfo.IndexInfo
            {
                IndexNbr = indexNbr,
                Name = name,
                Unique = unique
            });
        }

        /// <summary>
        /// Appends in call order, so calls for fields 3 and then 1 give an index on (3, 1).
        /// </summary>
        public void AddIndexPosition(int indexNbr, int fieldNbr, bool descending)
        {
            TableInfo.Indexes[indexNbr].Positions.Add(new TableInfo.IndexPosition(fieldNbr, descending));
        }

        public void AddForeignKey(int fkNbr, string name, long tableToId)
        {
            TableInfo.ForeignKeys.Add(fkNbr, new TableInfo.ForeignKey
            {
                FKNbr = fkNbr,
                Name = name,
                TableToId = tableToId
            });
        }

        public void AddForeignKeyPosition(int fkNbr, int fieldNbr)
        {
            TableInfo.ForeignKeys[fkNbr].Fields.Add(fieldNbr);
        }
    }
}
