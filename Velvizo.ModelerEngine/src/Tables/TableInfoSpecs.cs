/*
 * Converts a TableInfo into the ITableSpecs structure created by StructureFactory: first the
 * fields, then the primary key positions, indexes and foreign keys, each copied in the order its
 * collection yields them. Most values are copied straight from TableInfo. A field that refers to a
 * domain is resolved against the database instead: the domain row gives a field definition id, and
 * that definition gives the type, length and decimals. The connection is queried only for such
 * domain fields.
 */
using Velvizo.Database.Structure;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Common;
using Velvizo.Extensibility.Operation;

namespace Velvizo.ModelerEngine.Tables
{
    public sealed class TableInfoSpecs
    {
        /// <summary>
        /// Builds the specs object from the id, name and package values the caller passes, not from
        /// info.
        /// </summary>
        public static void GetTableSpecs(IConnection db, TableInfo info, long modelTableId, string tableName, long packageId, string packageName, out ITableSpecs specs)
        {
            specs = StructureFactory.CreateTableSpecs(modelTableId, tableName, packageId, packageName);

            GetFields(db, info, specs);

            foreach (int fieldNbr in info.PrimaryKeyPositions)
            {
                // Appends each key position with false, while index positions below pass their own
                // descending flag.
                specs.PrimaryKey.AppendPosition(fieldNbr, false);
            }

            foreach (TableInfo.IndexInfo indexInfo in info.Indexes.Values)
            {
                specs.AddIndexSpecs(GetIndexSpecs(indexInfo));
            }

            foreach (TableInfo.ForeignKey fk in info.ForeignKeys.Values)
            {
                specs.AddForeignKeySpecs(GetForeignKeySpecs(fk));
            }
        }

        private static void GetFields(IConnection db, TableInfo info, ITableSpecs specs)
        {
            IFieldSpecs fieldSpecs;
            foreach(TableInfo.FieldInfo fi in info.Fields.Values)
            {
                GetFieldSpecs(db, fi, out fieldSpecs);
                specs.AddFieldSpecs(fieldSpecs);
            }
        }

        private static void GetFieldSpecs(IConnection db, TableInfo.FieldInfo fieldInfo, out IFieldSpecs fieldSpecs)
        {
            fieldSpecs = StructureFactory.CreateFieldSpecs();
            fieldSpecs.Id = fieldInfo.FieldNbr;
            fieldSpecs.Name = fieldInfo.Name;
            fieldSpecs.AllowNulls = fieldInfo.AllowNulls;
            fieldSpecs.AutoNumber = fieldInfo.AutoNumber;
            fieldSpecs.AutonumberStart = fieldInfo.AutoStart;
            // A field without a domain must have FieldDefinition set, as AddFieldSelf does and as
            // the reader does when a row carries a field definition id; domain fields ignore any
            // DomainFieldDefinition and go to the database instead.
            if (fieldInfo.DomainId == null)
            {
                fieldSpecs.DataType = fieldInfo.FieldDefinition.DataType;
                fieldSpecs.MaxLength = fieldInfo.FieldDefinition.MaxLen;
                fieldSpecs.Decimals = fieldInfo.FieldDefinition.Decimals;
            }
            else
            {
                ReadDomainSpecs(db, fieldSpecs, (long)fieldInfo.DomainId);
            }
        }

        private static IIndexSpecs GetIndexSpecs(TableInfo.IndexInfo indexInfo)
        {
            IIndexSpecs indexSpecs = StructureFactory.CreateIndexSpecs();
            indexSpecs.Id = indexInfo.IndexNbr;
            indexSpecs.Name = indexInfo.Name;
            indexSpecs.Unique = indexInfo.Unique;
            foreach (TableInfo.IndexPosition indexPos in indexInfo.Positions)
            {
                indexSpecs.AppendPosition(indexPos.FieldNbr, indexPos.Descending);
            }
            return indexSpecs;
        }

        private static IForeignKeySpecs GetForeignKeySpecs(TableInfo.ForeignKey fk)
        {
            IForeignKeySpecs fkSpecs = StructureFactory.CreateForeignKeySpecs();
            fkSpecs.Id = fk.FKNbr;
            fkSpecs.Name = fk.Name;
            // Copies only the referenced table's id; the key's table name and package name are not
            // carried over.
            fkSpecs.TableTo = fk.TableToId;
            foreach (int nbr in fk.Fields)
            {
                fkSpecs.AppendField(nbr);
            }
            return fkSpecs;
        }

        /// <summary>
        /// Copies columns 2 to 4 of the definition row into the field's data type, length and
        /// decimals; CursorNextRequired receives the message and id for the case where no row
        /// matches.
        /// </summary>
        private static void ReadDefinitionSpecs(IConnection db, IFieldSpecs fieldSpecs, int fieldDefId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FieldDefinition);
            int dataTypeId, maxLen, decimals;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddFieldRange(1, 4);
                cursor.Specs.AddEqualCondition(1, fieldDefId);
                cursor.Open();

                CommonTools.CursorNextRequired(cursor, "Field Definition not found Id= ", fieldDefId);

                cursor.Read(2, out dataTypeId);
                cursor.Read(3, out maxLen);
                cursor.Read(4, out decimals);

                fieldSpecs.DataType = (DBDataTypes)dataTypeId;
                fieldSpecs.MaxLength = maxLen;
                fieldSpecs.Decimals = decimals;
            }
        }

        /// <summary>
        /// Performs two lookups in sequence: column 2 of the domain row gives the field definition
        /// id, and ReadDefinitionSpecs runs only after this cursor has been disposed.
        /// </summary>
        private static void ReadDomainSpecs(IConnection db, IFieldSpecs fieldSpecs, long domainId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Domain);
            int fieldDefId;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddField(2);
                cursor.Specs.AddEqualCondition(1, domainId);
                cursor.Open();

                CommonTools.CursorNextRequired(cursor, "Domain not found Id= ", domainId);

                cursor.Read(1, out fieldDefId);

            }
            ReadDefinitionSpecs(db, fieldSpecs, fieldDefId);
        }

    }
}
