/*
 * Loads one model table's definition from the solution database into a TableInfo. ReadTable runs
 * five readers in a fixed order over the same connection, and each opens a cursor on one catalog
 * table filtered by the model table id. Indexes and foreign keys open a nested cursor for each of
 * their rows to collect their positions, and field definitions do the same for their category
 * values. A field takes its type either from its own field definition or from a domain. Read takes
 * the 1-based position of a column in the order it was added to Specs, not the column number, so
 * AddField(2) followed by Read(1) reads column 2.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Extensibility.Operation;
using System;

namespace Velvizo.ModelerEngine.Tables
{
    public sealed class TableInfoReader
    {
        /// <summary>
        /// Each step fills its own part of tableInfo; a table with no row in the Table catalog
        /// still yields a TableInfo, with LastFieldNumber left as the new instance set it.
        /// </summary>
        public static TableInfo ReadTable(IConnection db, long modelTableId)
        {
            TableInfo tableInfo = new TableInfo();
            ReadRecord(db, modelTableId, tableInfo);
            ReadFields(db, modelTableId, tableInfo);
            ReadPrimaryKey(db, modelTableId, tableInfo);
            ReadIndexes(db, modelTableId, tableInfo);
            ReadForeignKeys(db, modelTableId, tableInfo);
            return tableInfo;
        }

        private static void ReadRecord(IConnection db, long modelTableId, TableInfo tableInfo)
        {
            // Takes column 2 of the Table catalog row whose column 1 equals modelTableId as the
            // last used field number; when no row matches, LastFieldNumber is not touched.
            long tableTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Table);
            int fieldNbr;
            using (ICursor cursor = db.CreateCursor(tableTableId, 0, 1))
            {
                cursor.Specs.AddField(2);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Open();
                if (cursor.Next())
                {
                    cursor.Read(1, out fieldNbr);
                    tableInfo.LastFieldNumber = fieldNbr;
                }
            }
        }

        private static void ReadFields(IConnection db, long modelTableId, TableInfo tableInfo)
        {
            // Looks up the owning package once, so that every field row with a domain can be
            // compared with it.
            long tablePackageId = GetTablePackageId(db, modelTableId);
            long fieldTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Field);
            using (ICursor cursor = db.CreateCursor(fieldTableId, 0, 0))
            {
                SetSpecsReadFields(modelTableId, cursor);
                cursor.Open();
                while (cursor.Next())
                {
                    ReadFieldRow(db, tableInfo, tablePackageId, cursor);
                }
            }
        }

        private static void SetSpecsReadFields(long modelTableId, ICursor cursor)
        {
            // Columns 1 to 9 of the field row take read positions 1 to 9, and each joined column
            // added below continues the count up to 17; adding or reordering any column here
            // shifts every position that ReadFieldRow reads after it.
            cursor.Specs.AddFieldRange(1, 9);
            cursor.Specs.AddEqualCondition(1, modelTableId);
            // Columns 2 and 3 of this join become positions 10 and 11, which ReadFieldRow reads as
            // data type and length for a field without a domain.
            var domainView = cursor.Specs.BaseView.AddForeignKey(FKFieldField.DomainFieldField, 2);
            domainView.Fields.Add(2);
            domainView.Fields.Add(3);
            // Column 2 of this join becomes position 12, read as the domain's field definition id;
            // the package joins below add positions 13 to 15 and the field definition join adds 16
            // and 17.
            var domainObjectView = cursor.Specs.BaseView.AddForeignKey(FKDomainFieldObject.Name, 3);
            domainObjectView.AddField(2);
            var domainPackageView = domainObjectView.AddForeignKey(FKObjectPackage.Name, 1);
            domainPackageView.AddField(3);
            domainPackageView.AddField(5);
            domainPackageView.AddForeignKey(FKPackagePackage.Name, 1).AddField(2);
            var fieldDefView = domainObjectView.AddForeignKey(FKDomainFieldFieldDefinition.Name, 2);
            fieldDefView.AddField(2);
            fieldDefView.AddField(3);
        }

        /// <summary>
        /// Builds one FieldInfo from the current row; positions 10 and 11 are read for a field
        /// without a domain and positions 12 to 17 for a field with one, and the other group is
        /// left unread.
        /// </summary>
        private static void ReadFieldRow(IConnection db, TableInfo tableInfo, long tablePackageId, ICursor cursor)
        {
            int fieldNbr;
            cursor.Read(2, out fieldNbr);
            string fieldName;
            cursor.Read(3, out fieldName);
            long? fieldDefId;
            cursor.Read(5, out fieldDefId);
            long? domainId;
            cursor.Read(6, out domainId);
            bool allowNulls;
            cursor.Read(7, out allowNulls);
            bool autoNumber;
            cursor.Read(8, out autoNumber);
            int autoStart;
            cursor.Read(9, out autoStart);
            string domainName = "";
            string domainPackageName = "";
            int dataTypeId, maxLen;
            long? domainFieldDefId = null;
            long domainPackageId;
            // Position 6 is the domain id; when it is null the type and length come from positions
            // 10 and 11, and the domain name and package name stay empty.
            if (domainId == null)
            {
                cursor.Read(10, out dataTypeId);
                cursor.Read(11, out maxLen);
            }
            else
            {
                cursor.Read(12, out domainFieldDefId);
                cursor.Read(13, out domainPackageId);
                cursor.Read(14, out domainName);
                cursor.Read(15, out domainPackageName);
                cursor.Read(16, out dataTypeId);
                cursor.Read(17, out maxLen);
                
                // Qualifies a domain from another package with that package's name: a domain Money
                // in package Common, used by a table in package Sales, becomes Common.Money.
                if(domainPackageId != tablePackageId)
                {
                    domainName = domainPackageName + '.' + domainName;
                }
            }

            TableInfo.FieldInfo fieldInfo = new TableInfo.FieldInfo
            {
                FieldNbr = fieldNbr,
                Name = fieldName,
                FieldDefinition = null,
                DomainId = domainId,
                DomainName = domainName,
                DomainPackageName = domainPackageName,
                AllowNulls = allowNulls,
                AutoNumber = autoNumber,
                AutoStart = autoStart,
                DataType = (DBDataTypes)dataTypeId,
                MaxLen = maxLen
            };

            // The field's own definition takes precedence: when both ids are present only
            // FieldDefinition is filled and DomainFieldDefinition stays null, and each lookup is
            // one more query through ReadFieldDefinition.
            if(fieldDefId != null)
            {
                fieldInfo.FieldDefinition = ReadFieldDefinition(db, (long)fieldDefId);
            }
            else if (domainFieldDefId != null)
            {
                fieldInfo.DomainFieldDefinition = ReadFieldDefinition(db, (long)domainFieldDefId);
            }

            tableInfo.Fields.Add(fieldNbr, fieldInfo);
        }

        /// <summary>
        /// Returns 0 instead of failing when the Object catalog has no row for the table; domain
        /// names are then qualified unless their package id is also 0.
        /// </summary>
        private static long GetTablePackageId(IConnection db, long modelTableId)
        {
            long tableTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            using (ICursor cursor = db.CreateCursor(tableTableId, 0, 1))
            {
                cursor.Specs.AddField(3);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Open();
                if (cursor.Next())
                {
                    long packageId;
                    cursor.Read(1, out packageId);
                    return packageId;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads columns 2 to 6 of the definition row and then its category values, with a second
        /// cursor opened while this one is still in use; CommonTools.CursorNextRequired receives
        /// the message and id for the case where no row matches.
        /// </summary>
        public static FieldDefinitionRecord ReadFieldDefinition(IConnection db, long fieldDefId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FieldDefinition);
            int dataTypeId, maxLen, decimals;
            string format;
            bool isCategory;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddFieldRange(1, 6);
                cursor.Specs.AddEqualCondition(1, fieldDefId);
                cursor.Open();

                CommonTools.CursorNextRequired(cursor, "Field Definition not found Id= ", fieldDefId);

                cursor.Read(2, out dataTypeId);
                cursor.Read(3, out maxLen);
                cursor.Read(4, out decimals);
                cursor.Read(5, out format);
                cursor.Read(6, out isCategory);

                FieldDefinitionRecord info = new FieldDefinitionRecord
                {
                    DataType = (DBDataTypes)dataTypeId,
                    MaxLen = maxLen,
                    Decimals = decimals,
                    Format = format,
                    IsCategory = isCategory,
                };

                ReadCategoryValues(db, fieldDefId, info);

                return info;
            }
        }

        /// <summary>
        /// Collects every category value whose column 1 equals the definition id, in the order the
        /// cursor returns them; columns 3 and 4 map to read positions 1 and 2.
        /// </summary>
        private static void ReadCategoryValues(IConnection db, long fieldDefId, FieldDefinitionRecord info)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.CategoryValue);
            string value, text;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                cursor.Specs.AddField(3);
                cursor.Specs.AddField(4);
                cursor.Specs.AddEqualCondition(1, fieldDefId);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(1, out value);
                    cursor.Read(2, out text);
                    info.CategoryValues.Add(new CategoryValue(value, text));
                }
            }
        }

        private static void ReadPrimaryKey(IConnection db, long modelTableId, TableInfo tableInfo)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.PrimaryKeyPosition);
            int fieldNbr;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                // Read position 2 is column 3, the field number; positions are appended in the
                // order rows arrive, and TableInfoSpecs later uses that order as the key's field
                // order.
                cursor.Specs.AddField(2);
                cursor.Specs.AddField(3);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(2, out fieldNbr);
                    tableInfo.PrimaryKeyPositions.Add(fieldNbr);
                }
            }
        }

        private static void ReadIndexes(IConnection db, long modelTableId, TableInfo tableInfo)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Index);
            int indexNbr;
            string name;
            bool unique;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                cursor.Specs.AddField(2);
                cursor.Specs.AddField(3);
                cursor.Specs.AddField(4);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(1, out indexNbr);
                    cursor.Read(2, out name);
                    cursor.Read(3, out unique);
                    TableInfo.IndexInfo indexInfo = new TableInfo.IndexInfo
                    {
                        IndexNbr = indexNbr,
                        Name = name,
                        Unique = unique,
                    };
                    // Reads the positions before the index is stored, using a nested cursor
                    // filtered by both table id and index number.
                    ReadIndexPositions(db, modelTableId, indexInfo);
                    tableInfo.Indexes.Add(indexNbr, indexInfo);
                }
            }
        }

        private static void ReadIndexPositions(IConnection db, long modelTableId, TableInfo.IndexInfo indexInfo)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.IndexPosition);
            int fieldNbr;
            bool descending;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                cursor.Specs.AddField(4);
                cursor.Specs.AddField(5);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Specs.AddEqualCondition(2, indexInfo.IndexNbr);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(1, out fieldNbr);
                    cursor.Read(2, out descending);
                    indexInfo.Positions.Add(new TableInfo.IndexPosition(fieldNbr, descending));
                }
            }
        }

        private static void ReadForeignKeys(IConnection db, long modelTableId, TableInfo tableInfo)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ForeignKey);
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                // Columns 1 to 4 are selected: position 2 holds the key number, 3 its name and 4
                // the referenced table id.
                cursor.Specs.AddFieldRange(1, 4);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Open();
                while (cursor.Next())
                {
                    ProcessForeignKey(db, modelTableId, tableInfo, cursor);
                }
            }
        }

        private static void ProcessForeignKey(IConnection db, long modelTableId, TableInfo tableInfo, ICursor cursor)
        {
            int fkNbr;
            string fkName;
            int tableToId;
            string tableToName;
            string tableToPackageName;
            long tableToPackageId;
            cursor.Read(2, out fkNbr);
            cursor.Read(3, out fkName);
            cursor.Read(4, out tableToId);
            // Resolves the referenced table's name and package name with a further query;
            // GetTableName requires that table to exist, and the package id it returns is not
            // stored in the key.
            tableToName = GetTableName(db, tableToId, out tableToPackageId, out tableToPackageName);
            TableInfo.ForeignKey fk = new TableInfo.ForeignKey
            {
                FKNbr = fkNbr,
                Name = fkName,
                TableToId = tableToId,
                TableToName = tableToName,
                TableToPackageName = tableToPackageName,
            };
            ReadForeignKeyPositions(db, modelTableId, fk);
            tableInfo.ForeignKeys.Add(fkNbr, fk);
        }

        /// <summary>
        /// Collects column 4 of each position row that matches both the table id and the key
        /// number, in cursor order, as the key's field numbers.
        /// </summary>
        private static void ReadForeignKeyPositions(IConnection db, long modelTableId, TableInfo.ForeignKey fk)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ForeignKeyPosition);
            int fieldNbr;
            using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
            {
                cursor.Specs.AddField(4);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Specs.AddEqualCondition(2, fk.FKNbr);
                cursor.Open();
                while (cursor.Next())
                {
                    cursor.Read(1, out fieldNbr);
                    fk.Fields.Add(fieldNbr);
                }
            }
        }

        /// <summary>
        /// Reads the Object catalog row for the table: position 1 is column 3 (package id),
        /// position 2 is column 5 (table name), and position 3 is column 2 of the joined package
        /// row (package name); CursorNextRequired covers the case where no row matches.
        /// </summary>
        public static string GetTableName(IConnection tx, long modelTableId, out long packageId, out string packageName)
        {
            long tableTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            string tableName;
            using (ICursor cursor = tx.CreateCursor(tableTableId, 0, 1))
            {
                cursor.Specs.AddField(3);
                cursor.Specs.AddField(5);
                cursor.Specs.AddEqualCondition(1, modelTableId);
                cursor.Specs.BaseView.AddForeignKey(FKObjectPackage.Name, 1).AddField(2);
                cursor.Open();
                CommonTools.CursorNextRequired(cursor, "Table not found Id=", modelTableId);
                cursor.Read(1, out packageId);
                cursor.Read(2, out tableName);
                cursor.Read(3, out packageName);
                return tableName;
            }
        }
    }
}
