/*
 * Generates PostgreSQL DDL and related script text into one StringBuilder, and keeps a TableMap,
 * built over that same builder, in step with each schema change. Callers issue calls such as
 * CreateTable, CreateField, ModifyField or DropIndex, then read the accumulated script with
 * ToString and reset it with Clear. Most schema methods first append the SQL statement and then
 * call the matching TableMap method, so table, field, key and index records follow the DDL order.
 * Constraint and index names are derived from the numeric table id plus a logical name, so drops
 * and renames must receive the same id and name used at creation.
 */
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using NpgsqlTypes;
using System;
using System.Globalization;
using System.Text;

namespace Velvizo.Adapters.PostgreSql
{
    internal sealed class CodeBuilder
    {
        /// <summary>
        /// Used as LC_COLLATE when CreateBlankDatabase receives a null or empty collation name.
        /// </summary>
        public const string DefaultCollation = "default";
        public const int DefaultTimeout = 500;

        /// <summary>
        /// The single output buffer for every statement this class appends; it grows across calls
        /// until Clear is called.
        /// </summary>
        private readonly StringBuilder _builder;
        private readonly TableMap _map;

        public CodeBuilder()
        {
            _builder = new StringBuilder();
            // The map is constructed over this same builder rather than its own, so ToString and
            // Clear cover the one shared buffer.
            _map = new TableMap(_builder);
        }

        public override string ToString() { return _builder.ToString(); }

        /// <summary>
        /// Empties the shared buffer so the next operation's script starts empty; the map object
        /// itself is kept and reused.
        /// </summary>
        public void Clear() { _builder.Clear(); }

        /// <summary>
        /// Builds one create database statement with UTF8 encoding and an unlimited connection
        /// count. For example, name sales with a null collation gives ... LC_COLLATE=default;. The
        /// name and collation are inserted unquoted.
        /// </summary>
        public void CreateBlankDatabase(string name, string collationName)
        {
            _builder.Append("create database ");
            _builder.Append(name);
            _builder.Append(" ");
            string collation = collationName;
            if (String.IsNullOrEmpty(collation))
                collation = DefaultCollation;
            _builder.Append("WITH ENCODING='UTF8' OWNER=postgres CONNECTION LIMIT=-1 LC_COLLATE=");
            _builder.Append(collation);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Only the map produces output here; no DDL for tables is written by this call.
        /// </summary>
        public void FormatBlankDatabase()
        {
            _map.CreateMaps();
        }

        public void DropDatabase(string name)
        {
            _builder.Append("drop database ");
            _builder.Append(name);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Emits create table, then sequence restarts, map records and indexes, in that order.
        /// Precondition: tableId must be a key of dbSpecs.Tables, and so must every table
        /// referenced by its foreign keys when includeFKs is true.
        /// </summary>
        public void CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
        {
            ITableSpecs tableSpecs = dbSpecs.Tables[tableId];
            _builder.Append("create table ");
            _builder.Append(tableSpecs.FullName);
            _builder.AppendLine(" ");
            _builder.AppendLine("(");
            // Every field line ends with a comma, so the primary key clause that follows is what
            // closes the column list.
            CreateTableFieldsSql(tableSpecs);
            CreateTablePrimaryKey(tableSpecs);
            // Each foreign key brings its own leading comma; with includeFKs false they can be
            // added later through CreateForeignKey.
            if (includeFKs)
                AddForeignKeys(dbSpecs, tableSpecs);
            _builder.AppendLine(");");
            // Runs after the create table statement closes, because a serial column's sequence
            // exists only once its table does.
            InitializeSerialSequences(tableSpecs.FullName, tableSpecs);
            // Map records come after the DDL; foreign key records are written here only when the
            // constraints were emitted above.
            AddTableMaps(tableSpecs, includeFKs);
            // Indexes are separate create index statements, so they must follow the table; each
            // also writes its own index map records.
            AddIndexes(tableSpecs);
        }

        /// <summary>
        /// Columns appear in the key order of table.Fields, which becomes the column order of the
        /// new table.
        /// </summary>
        private void CreateTableFieldsSql(ITableSpecs table)
        {
            foreach (int fieldId in table.Fields.Keys)
            {
                IFieldSpecs fieldSpecs = table.Fields[fieldId];
                _builder.Append("    ");
                _builder.Append(fieldSpecs.Name);
                _builder.Append(" ");
                AddFieldDefinition(table.Id, fieldSpecs);
                _builder.AppendLine(",");
            }
        }

        /// <summary>
        /// Nullable columns get no default and no not-null. Not-null autonumber columns get
        /// only not null. Every other not-null column gets a named default constraint,
        /// DF_&lt;tableId&gt;_&lt;field&gt;, holding the type's default, and not null.
        /// </summary>
        private void AddFieldDefinition(long tableId, IFieldSpecs fieldSpecs)
        {
            string dataTypeName = FieldTypeName(fieldSpecs);
            _builder.Append(dataTypeName);
            if (!fieldSpecs.AllowNulls)
            {
                // An autonumber numeric already maps to a serial type, which carries its own
                // default, so only not null is added.
                if (fieldSpecs.AutoNumber)
                    _builder.Append(" not null");
                else
                {
                    _builder.Append(" constraint ");
                    _builder.Append(FieldDefaultConstraintName(tableId, fieldSpecs.Name));
                    _builder.Append(" default ");
                    _builder.Append(DataTypeDefault(fieldSpecs.DataType));
                    _builder.Append(" not null");
                }
            }
        }

        /// <summary>
        /// Supplies the literal used both in the named default at creation and in DisableNulls. For
        /// example, a string column gets '' and a date or instant column gets '1900-01-01'. Any
        /// other enum value throws NotImplementedException.
        /// </summary>
        public static string DataTypeDefault(DBDataTypes type)
        {
            switch (type)
            {
                case DBDataTypes.DBTypeBool:
                    return "false";
                case DBDataTypes.DBTypeNumeric:
                    return "0";
                case DBDataTypes.DBTypeDate:
                case DBDataTypes.DBTypeInstant:
                    return "'1900-01-01'";
                case DBDataTypes.DBTypeString:
                    return "''";
                case DBDataTypes.DBTypeBinary:
                    // Produces a one-byte bytea value holding zero.
                    return "decode('00', 'hex')";
                case DBDataTypes.DBTypeTime:
                    return "'00:00:00'";
                default:
                    throw new NotImplementedException("Unsupported data type.");
            }
        }

        /// <summary>
        /// Emits the primary key as the last required entry of the column list; precondition: the
        /// table specs hold a primary key.
        /// </summary>
        private void CreateTablePrimaryKey(ITableSpecs specs)
        {
            _builder.Append(" constraint ");
            AddPrimaryKey(specs, specs.PrimaryKey);
        }

        /// <summary>
        /// Shared by CreateTable and CreatePrimaryKey. The constraint is named PK_ plus the table
        /// id, e.g. PK_42, and the columns follow Positions order, each wrapped in double quotes.
        /// </summary>
        private void AddPrimaryKey(ITableSpecs tableSpecs, IPrimaryKeySpecs pkSpecs)
        {
            bool first = true;
            _builder.Append(PrimaryKeyName(tableSpecs.Id));
            _builder.Append(" primary key");
            _builder.Append("(");
            for (int posIx = 0; posIx < pkSpecs.Positions.Count; posIx++)
            {
                IIndexPositionSpecs posSpecs = pkSpecs.Positions[posIx];
                IFieldSpecs fieldSpecs = tableSpecs.Fields[posSpecs.FieldId];
                // The first flag puts commas only between names: positions A and B give ("A","B").
                if (first == false)
                    _builder.Append(",");
                first = false;
                _builder.Append("\"");
                _builder.Append(fieldSpecs.Name);
                _builder.Append("\"");
            }
            _builder.Append(")");
        }

        /// <summary>
        /// Lists the source columns in specs.Fields order; this order pairs one-to-one with the
        /// target's primary key positions emitted by AddForeignKeyFieldsTo.
        /// </summary>
        private void AddForeignKeyFieldsFrom(ITableSpecs tableSpecs, IForeignKeySpecs specs)
        {
            bool first = true;
            foreach (int fieldId in specs.Fields)
            {
                if (first == false)
                    _builder.Append(",");
                first = false;
                IFieldSpecs fieldSpecs = tableSpecs.Fields[fieldId];
                _builder.Append("\"");
                _builder.Append(fieldSpecs.Name);
                _builder.Append("\"");
            }
        }

        private void AddForeignKeys(IDatabaseSpecs dbSpecs, ITableSpecs specs)
        {
            foreach (IForeignKeySpecs fkSpecs in specs.ForeignKeys.Values)
            {
                // Each target table is looked up by TableTo, so every referenced table must be
                // present in dbSpecs.Tables.
                ITableSpecs tableToSpecs = dbSpecs.Tables[fkSpecs.TableTo];
                CreateTableForeignKey(specs, fkSpecs, tableToSpecs);
            }
        }

        private void CreateTableForeignKey(ITableSpecs specs, IForeignKeySpecs foreignSpecs,
            ITableSpecs tableToSpecs)
        {
            // The leading comma ends the previous entry, either the primary key clause or an
            // earlier foreign key, inside the create table list.
            _builder.AppendLine(",");
            _builder.Append(" constraint ");
            AddForeignKey(specs, foreignSpecs, tableToSpecs);
        }

        /// <summary>
        /// The alter table counterpart for tables created with includeFKs false; here the map
        /// record is written directly instead of in AddTableMaps.
        /// </summary>
        public void CreateForeignKey(ITableSpecs tableSpecs, IForeignKeySpecs fkSpecs,
            ITableSpecs foreignTableSpecs)
        {
            _builder.Append("alter table ");
            _builder.Append(tableSpecs.FullName);
            _builder.AppendLine(" add");
            _builder.Append(" constraint ");
            AddForeignKey(tableSpecs, fkSpecs, foreignTableSpecs);
            _builder.AppendLine(";");
            AddForeignKeyMap(tableSpecs, fkSpecs);
        }

        /// <summary>
        /// Constraint name is FK_&lt;tableId&gt;_&lt;name&gt;, e.g. table 7 and key Owner give
        /// "FK_7_Owner". The referenced columns are always the target table's primary key columns,
        /// in position order.
        /// </summary>
        private void AddForeignKey(ITableSpecs specs, IForeignKeySpecs foreignSpecs, ITableSpecs tableToSpecs)
        {
            string tableToName = tableToSpecs.FullName;
            _builder.Append("\"");
            _builder.Append(ForeignKeyName(specs.Id, foreignSpecs.Name));
            _builder.Append("\" foreign key (");
            AddForeignKeyFieldsFrom(specs, foreignSpecs);
            _builder.Append(") references \"");
            _builder.Append(tableToName);
            _builder.Append("\" (");
            AddForeignKeyFieldsTo(tableToSpecs);
            _builder.AppendLine(")");
        }

        private void InitializeSerialSequences(string fullTableName, ITableSpecs specs)
        {
            foreach (IFieldSpecs fieldSpecs in specs.Fields.Values)
            {
                InitializeSerialIfNeeded(fullTableName, fieldSpecs);
            }
        }

        private void InitializeSerialIfNeeded(string fullTableName, IFieldSpecs field)
        {
            if (HasSpecialSequence(field))
                AddFieldSequence(fullTableName, field);
        }

        /// <summary>
        /// Only autonumber fields with a nonzero start get a restart; a start of 0 leaves the
        /// sequence as PostgreSQL created it.
        /// </summary>
        private bool HasSpecialSequence(IFieldSpecs specs)
        {
            return specs.AutoNumber && specs.AutonumberStart != 0;
        }

        /// <summary>
        /// Builds the sequence name as &lt;table&gt;_&lt;field&gt;_seq, the name PostgreSQL gives a
        /// serial column's sequence. For example, table orders, field id and start 1000 give alter
        /// sequence orders_id_seq restart with 1000;.
        /// </summary>
        private void AddFieldSequence(string fullTableName, IFieldSpecs specs)
        {
            _builder.Append("alter sequence ");
            _builder.Append(fullTableName);
            _builder.Append("_");
            _builder.Append(specs.Name);
            _builder.Append("_");
            _builder.Append("seq restart with ");
            // Invariant culture keeps the number's text independent of the current culture.
            _builder.Append(specs.AutonumberStart.ToString(CultureInfo.InvariantCulture));
            _builder.AppendLine(";");
        }

        private void AddIndexes(ITableSpecs specs)
        {
            foreach (IIndexSpecs indexSpecs in specs.Indexes.Values)
            {
                CreateIndex(specs, indexSpecs);
            }
        }

        /// <summary>
        /// The index name is ix_&lt;tableId&gt;_&lt;name&gt;, e.g. ix_42_byDate, and a Unique spec
        /// adds unique. Also callable on an existing table; the map records follow the DDL.
        /// </summary>
        public void CreateIndex(ITableSpecs tableSpecs, IIndexSpecs indexSpecs)
        {
            _builder.Append("create ");
            if (indexSpecs.Unique)
                _builder.Append("unique ");
            _builder.Append("index ");
            _builder.Append(IndexName(tableSpecs.Id, indexSpecs.Name));
            _builder.Append(" on ");
            _builder.Append(tableSpecs.FullName);
            _builder.Append("(");
            bool first = true;
            foreach (IIndexPositionSpecs posSpecs in indexSpecs.Positions)
            {
                // AddIndexPosition returns the updated flag, false after the first column, so
                // every later column gets a leading comma.
                first = AddIndexPosition(tableSpecs, first, posSpecs);
            }
            _builder.AppendLine(");");
            CreateIndex_Maps(tableSpecs, indexSpecs);
        }

        private bool AddIndexPosition(ITableSpecs tableSpecs, bool first, IIndexPositionSpecs posSpecs)
        {
            if (first == false)
                _builder.Append(",");
            first = false;
            IFieldSpecs fieldSpecs = tableSpecs.Fields[posSpecs.FieldId];
            _builder.Append("\"");
            _builder.Append(fieldSpecs.Name);
            _builder.Append("\"");
            // A descending position adds desc to that column only; the others keep the default
            // ascending order.
            if (posSpecs.Descending)
                _builder.Append(" desc");
            return first;
        }

        /// <summary>
        /// Index map positions are 1-based: the first column of an index is stored as position 1.
        /// </summary>
        private void CreateIndex_Maps(ITableSpecs tableSpecs, IIndexSpecs indexSpecs)
        {
            _map.AddIndex(tableSpecs.Id, indexSpecs.Id, indexSpecs.Name, indexSpecs.Unique);
            for (int ix = 0; ix < indexSpecs.Positions.Count; ix++)
            {
                IIndexPositionSpecs posSpecs = indexSpecs.Positions[ix];
                int position = ix + 1;
                _map.AddIndexPos(tableSpecs.Id, indexSpecs.Id, position,
                    posSpecs.FieldId, posSpecs.Descending);
            }
        }

        private void AddForeignKeyFieldsTo(ITableSpecs tableToSpecs)
        {
            IPrimaryKeySpecs pkSpecs = tableToSpecs.PrimaryKey;
            bool first = true;
            foreach (IIndexPositionSpecs posSpecs in pkSpecs.Positions)
            {
                int fieldId = posSpecs.FieldId;
                string fieldName = tableToSpecs.Fields[fieldId].Name;
                if (first == false)
                    _builder.Append(",");
                first = false;
                _builder.Append("\"");
                _builder.Append(fieldName);
                _builder.Append("\"");
            }
        }

        /// <summary>
        /// Records the table, then each field, then the foreign keys when they were emitted, and
        /// last the primary key positions.
        /// </summary>
        private void AddTableMaps(ITableSpecs specs, bool includeFKs)
        {
            _map.AddTable(specs.Id, specs.Name, specs.PackageId);
            foreach (int fieldId in specs.Fields.Keys)
            {
                IFieldSpecs fieldSpecs = specs.Fields[fieldId];
                _map.AddField(specs.Id, fieldSpecs);
            }
            if (includeFKs)
            {
                foreach (IForeignKeySpecs fkSpecs in specs.ForeignKeys.Values)
                    AddForeignKeyMap(specs, fkSpecs);
            }
            AddPrimaryKeyMap(specs.Id, specs.PrimaryKey);
        }

        /// <summary>
        /// Nonzero decimals are checked first and give numeric(maxLen,decimals), even for
        /// autonumber. Otherwise maxLen picks the integer width: above 9 gives bigint, 5 to 9 gives
        /// integer, and 4 or less gives smallint; autonumber swaps in the serial form. Examples:
        /// (12,0) gives bigint, (9,0,autonumber) gives serial, (4,0) gives smallint and (10,2)
        /// gives numeric(10,2).
        /// </summary>
        private static NpgsqlDbType GetNumericType(int maxLen, int decimals, bool autonumber, out string typeName)
        {
            // The "d" format produces plain decimal digits for the type text.
            string leftDigits = maxLen.ToString("d");
            string numDecimals = decimals.ToString("d");
            if (decimals != 0)
            {
                typeName = "numeric(" + leftDigits + "," + numDecimals + ")";
                return NpgsqlDbType.Numeric;
            }
            if (maxLen > 9)
            {
                if (autonumber)
                    typeName = "bigserial";
                else
                    typeName = "bigint";
                return NpgsqlDbType.Bigint;
            }
            if (maxLen > 4)
            {
                if (autonumber)
                    typeName = "serial";
                else
                    typeName = "integer";
                return NpgsqlDbType.Integer;
            }
            else
            {
                if (autonumber)
                    typeName = "smallserial";
                else
                    typeName = "smallint";
                return NpgsqlDbType.Smallint;
            }
        }

        /// <summary>
        /// Returns both the Npgsql parameter type and the SQL type name used in DDL. Strings with
        /// MaxLength 0 or less become TEXT but still report Varchar. Any type not listed is checked
        /// against DBTypeBinary through Cell.CheckExpectedValue and then mapped to bytea.
        /// </summary>
        public static NpgsqlDbType GetPGType(IFieldSpecs fieldSpecs, out string typeName)
        {
            switch (fieldSpecs.DataType)
            {
                case DBDataTypes.DBTypeBool:
                    {
                        typeName = "boolean";
                        return NpgsqlDbType.Boolean;
                    }
                case DBDataTypes.DBTypeDate:
                    {
                        typeName = "date";
                        return NpgsqlDbType.Date;
                    }
                case DBDataTypes.DBTypeInstant:
                    {
                        typeName = "timestamp";
                        return NpgsqlDbType.Timestamp;
                    }
                case DBDataTypes.DBTypeNumeric:
                    {
                        return GetNumericType(fieldSpecs.MaxLength,
                            fieldSpecs.Decimals,
                            fieldSpecs.AutoNumber,
                            out typeName);
                    }
                case DBDataTypes.DBTypeString:
                    {
                        if (fieldSpecs.MaxLength > 0)
                            typeName = "varchar(" +
                                fieldSpecs.MaxLength.ToString("d")
                                + ")";
                        else
                            typeName = "TEXT";
                        return NpgsqlDbType.Varchar;
                    }
                case DBDataTypes.DBTypeTime:
                    {
                        typeName = "time";
                        return NpgsqlDbType.Time;
                    }
                default:
                    {
                        Cell.CheckExpectedValue(DBDataTypes.DBTypeBinary, fieldSpecs.DataType);
                        typeName = "bytea";
                        return NpgsqlDbType.Bytea;
                    }
            }
        }

        /// <summary>
        /// Only the DDL name is needed here, so the Npgsql enum returned by GetPGType is discarded.
        /// </summary>
        private string FieldTypeName(IFieldSpecs specs)
        {
            string typeName;
            NpgsqlDbType pType = GetPGType(specs, out typeName);
            return typeName;
        }

        /// <summary>
        /// Positions are stored 1-based with their descending flag, e.g. a two-column key is
        /// recorded as positions 1 and 2.
        /// </summary>
        private void AddPrimaryKeyMap(long tableId, IPrimaryKeySpecs newSpecs)
        {
            for (int posIx = 0; posIx < newSpecs.Positions.Count; posIx++)
            {
                int position = posIx + 1;
                IIndexPositionSpecs posSpecs = newSpecs.Positions[posIx];
                _map.AddPrimaryKeyPosition(tableId, position, posSpecs.FieldId, posSpecs.Descending);
            }
        }

        /// <summary>
        /// Records the key, then its columns numbered 1-based in specs.Fields order; both
        /// AddTableMaps and CreateForeignKey use it.
        /// </summary>
        private void AddForeignKeyMap(ITableSpecs tableSpecs, IForeignKeySpecs fkSpecs)
        {
            _map.AddForeignKey(tableSpecs.Id, fkSpecs.Id, fkSpecs.Name, fkSpecs.TableTo);
            for (int posIx = 0; posIx < fkSpecs.Fields.Count; posIx++)
            {
                int position = posIx + 1;
                int fieldId = fkSpecs.Fields[posIx];
                _map.AddForeignKeyPosition(tableSpecs.Id, fkSpecs.Id, position, fieldId);
            }
        }

        /// <summary>
        /// The table name is used as given, while the map entry is removed by its id.
        /// </summary>
        public void DropTable(long tableId, string tableName)
        {
            _builder.Append("drop table ");
            _builder.Append(tableName);
            _builder.AppendLine(";");
            _map.RemoveTable(tableId);
        }

        /// <summary>
        /// The old full name is used as given and the new name is quoted; afterwards the map stores
        /// the new name for the id.
        /// </summary>
        public void RenameTable(long tableId, string oldFullName, string newName, string packageName)
        {
            _builder.AppendLine(string.Format("alter table {0} rename to \"{2}\";", oldFullName, packageName, newName));
            _map.RenameTable(tableId, newName);
        }

        /// <summary>
        /// Only the map changes; no DDL is produced by this call.
        /// </summary>
        public void MoveTable(long tableId, long newPackageId)
        {
            _map.MoveTable(tableId, newPackageId);
        }

        /// <summary>
        /// Uses the same definition rules as CreateTable, so a not-null, non-autonumber column gets
        /// its DF_ default, which PostgreSQL also writes into existing rows.
        /// </summary>
        public void CreateField(ITableSpecs tableSpecs, IFieldSpecs fieldSpecs)
        {
            _builder.Append("alter table ");
            _builder.Append(tableSpecs.FullName);
            _builder.AppendLine(" add");
            _builder.Append("    ");
            _builder.Append(fieldSpecs.Name);
            _builder.Append(" ");
            AddFieldDefinition(tableSpecs.Id, fieldSpecs);
            _builder.AppendLine(";");
            _map.AddField(tableSpecs.Id, fieldSpecs);
        }

        /// <summary>
        /// The index name is rebuilt from the table id and logical name, so both must match those
        /// passed to CreateIndex.
        /// </summary>
        public void DropIndex(long tableId, int indexId, string indexName)
        {
            _builder.Append("drop index ");
            _builder.Append(IndexName(tableId, indexName));
            _builder.AppendLine(";");
            _map.RemoveIndex(tableId, indexId);
        }

        /// <summary>
        /// The constraint name is rebuilt as FK_&lt;tableId&gt;_&lt;fkName&gt;, so it must match
        /// the one used at creation.
        /// </summary>
        public void DropForeignKey(long tableId, int fkId, string tableFullName, string fkName)
        {
            _builder.Append("alter table ");
            _builder.Append(tableFullName);
            _builder.Append(" drop constraint \"");
            _builder.Append(ForeignKeyName(tableId, fkName));
            _builder.AppendLine("\";");
            _map.RemoveForeignKey(tableId, fkId);
        }

        /// <summary>
        /// Emits the drop column statement first, then removes the field's map record.
        /// </summary>
        public void DropField(long tableId, int fieldId, string tableFullName, string fieldName)
        {
            DropPhysicalField(tableFullName, fieldName);
            DropFieldMappings(tableId, fieldId);
        }

        private void DropPhysicalField(string tableFullName, string fieldName)
        {
            _builder.Append("alter table ");
            _builder.Append(tableFullName);
            _builder.AppendLine(" drop column");
            _builder.Append("    ");
            _builder.Append(fieldName);
            _builder.AppendLine(";");
        }

        private void DropFieldMappings(long tableId, int fieldId)
        {
            _map.RemoveField(tableId, fieldId);
        }

        /// <summary>
        /// Both names gain the ix_&lt;tableId&gt;_ prefix in the SQL, but the map stores only the
        /// logical new name.
        /// </summary>
        public void RenameIndex(long tableId, int indexId, string oldName, string newName)
        {
            string oldIndexName = IndexName(tableId, oldName);
            string newIndexName = IndexName(tableId, newName);
            _builder.AppendLine(string.Format(@"alter index {0} rename to ""{1}"";", oldIndexName, newIndexName));
            _map.RenameIndex(tableId, indexId, newName);
        }

        /// <summary>
        /// Both names gain the FK_&lt;tableId&gt;_ prefix in the SQL, but the map stores only the
        /// logical new name.
        /// </summary>
        public void RenameForeignKey(long tableId, int fkId, string tableFullName, string oldName, string newName)
        {
            string oldFKName = ForeignKeyName(tableId, oldName);
            string newFKName = ForeignKeyName(tableId, newName);
            _builder.AppendLine(string.Format("alter table {0} rename constraint \"{1}\" to \"{2}\";", tableFullName, oldFKName, newFKName));
            _map.RenameForeignKey(tableId, fkId, newName);
        }

        private void RenameField(long tableId, int fieldId,
            string tableFullName, string oldName, string newName)
        {
            _builder.AppendLine(string.Format("alter table {0} rename column {1} to {2};", tableFullName, oldName, newName));
            _map.RenameField(tableId, fieldId, newName);
        }

        /// <summary>
        /// Order matters: the rename runs first, so the type and nullability statements that follow
        /// already refer to the new column name in fieldSpecs. The map is updated from the new
        /// specs whether or not any statement was emitted.
        /// </summary>
        public void ModifyField(long id, string fullName,
            IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs)
        {
            RenameFieldIfNeeded(id, fullName, fieldSpecs, oldSpecs);
            ChangeFieldTypeIfNeeded(fullName, fieldSpecs, oldSpecs);
            ChangeNotNullIfNeeded(fullName, fieldSpecs, oldSpecs);
            _map.UpdateField(id, fieldSpecs);
        }

        private void RenameFieldIfNeeded(long id, string fullName,
            IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs)
        {
            if (fieldSpecs.Name != oldSpecs.Name)
                RenameField(id, fieldSpecs.Id, fullName, oldSpecs.Name, fieldSpecs.Name);
        }

        private void ChangeFieldTypeIfNeeded(string tableFullName, IFieldSpecs fieldSpecs,
            IFieldSpecs oldSpecs)
        {
            // When IsSameType reports a difference, the column is given the full new type name
            // rather than a partial change.
            if (!fieldSpecs.IsSameType(oldSpecs))
                ChangeFieldType(tableFullName, fieldSpecs);
        }

        /// <summary>
        /// Acts only when AllowNulls changes; if both specs agree, nothing is appended.
        /// </summary>
        private void ChangeNotNullIfNeeded(string tableFullName, IFieldSpecs fieldSpecs,
            IFieldSpecs oldSpecs)
        {
            if (fieldSpecs.AllowNulls && !oldSpecs.AllowNulls)
            {
                EnableNulls(tableFullName, fieldSpecs);
                return;
            }
            if (!fieldSpecs.AllowNulls && oldSpecs.AllowNulls)
            {
                DisableNulls(tableFullName, fieldSpecs);
                return;
            }
        }

        /// <summary>
        /// The default is dropped before nulls are allowed, keeping the rule that nullable columns
        /// carry no default.
        /// </summary>
        private void EnableNulls(string tableName, IFieldSpecs fieldSpecs)
        {
            string statement = string.Format("alter table {0} alter column {1} drop default;", tableName, fieldSpecs.Name);
            _builder.AppendLine(statement);
            statement = string.Format("alter table {0} alter column {1} drop not null;", tableName, fieldSpecs.Name);
            _builder.AppendLine(statement);
        }

        /// <summary>
        /// The default is set before not null. Existing rows must already hold no nulls for set not
        /// null to succeed, because a column default applies only to later inserts.
        /// </summary>
        private void DisableNulls(string tableName, IFieldSpecs fieldSpecs)
        {
            string statement = string.Format("alter table {0} alter column {1} set default {2};", tableName, fieldSpecs.Name, DataTypeDefault(fieldSpecs.DataType));
            _builder.AppendLine(statement);//Alter table add default to empty column
            statement = string.Format("alter table {0} alter column {1} set not null;", tableName, fieldSpecs.Name);
            _builder.AppendLine(statement);//Alter table make column not null
        }

        /// <summary>
        /// Emits alter table t alter column c type followed by the name from GetPGType; for
        /// example, a string with MaxLength 50 gives varchar(50).
        /// </summary>
        public void ChangeFieldType(string tableFullName, IFieldSpecs fieldSpecs)
        {
            _builder.Append("alter table ");
            _builder.Append(tableFullName);
            _builder.AppendLine(" ");
            _builder.Append("alter column ");
            _builder.Append(fieldSpecs.Name);
            _builder.Append(" type ");
            string dataTypeName = FieldTypeName(fieldSpecs);
            _builder.Append(" ");
            _builder.Append(dataTypeName);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// The constraint name PK_&lt;id&gt; comes from the table id, and the map's primary key
        /// records are cleared with it.
        /// </summary>
        public void DropPrimaryKey(ITableSpecs tableSpecs)
        {
            string pkName = PrimaryKeyName(tableSpecs.Id);
            _builder.Append("alter table ");
            _builder.Append(tableSpecs.FullName);
            _builder.Append(" drop constraint ");
            _builder.Append(pkName);
            _builder.AppendLine(";");
            _map.ClearPrimaryKey(tableSpecs.Id);
        }

        /// <summary>
        /// Mirrors CreateTablePrimaryKey for an existing table; its positions are then recorded
        /// 1-based in the map.
        /// </summary>
        public void CreatePrimaryKey(ITableSpecs tableSpecs, IPrimaryKeySpecs newSpecs)
        {
            _builder.Append("alter table ");
            _builder.Append(tableSpecs.FullName);
            _builder.AppendLine(" add");
            _builder.Append("constraint ");
            AddPrimaryKey(tableSpecs, newSpecs);
            _builder.AppendLine(";");
            AddPrimaryKeyMap(tableSpecs.Id, newSpecs);
        }

        /// <summary>
        /// Each Read method appends nothing itself; the map handles the query.
        /// </summary>
        public void ReadPackageMap()
        {
            _map.ReadPackageMap();
        }

        public void ReadTableMap()
        {
            _map.ReadTableMap();
        }

        public void ReadFieldMap(long tableId)
        {
            _map.ReadFieldMap(tableId);
        }

        public void ReadPrimaryKeyMap(long tableId)
        {
            _map.ReadPrimaryKey(tableId);
        }

        public void ReadForeignKeyMap(long tableId)
        {
            _map.ReadForeignKeys(tableId);
        }

        public void ReadForeignKeyPosMap(long tableId)
        {
            _map.ReadForeignKeyPositions(tableId);
        }

        public void ReadIndexMap(long tableId)
        {
            _map.ReadIndexes(tableId);
        }

        public void ReadIndexPosMap(long tableId)
        {
            _map.ReadIndexPositions(tableId);
        }

        /// <summary>
        /// All names use the invariant text of the id, so table 42 gives PK_42, FK_42_x, ix_42_x
        /// and DF_42_x.
        /// </summary>
        private string PrimaryKeyName(long tableId)
        {
            return "PK_" + IdToString(tableId);
        }

        private string ForeignKeyName(long tableId, string fkName)
        {
            return "FK_" + IdToString(tableId) + "_" + fkName;
        }

        private string IndexName(long tableId, string name)
        {
            return "ix_" + IdToString(tableId) + "_" + name;
        }

        private string FieldDefaultConstraintName(long tableId, string fieldName)
        {
            return "DF_" + IdToString(tableId) + "_" + fieldName;
        }

        private string IdToString(long id) { return id.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Package records exist only in the map; no DDL is produced for packages.
        /// </summary>
        public void CreatePackageRecord(long packageId, string packageName)
        {
            _map.AddPackage(packageId, packageName);
        }

        public void RenamePackageRecord(long packageId, string newName)
        {
            _map.RenamePackageRecord(packageId, newName);
        }

        public void DropPackageRecord(long packageId)
        {
            _map.RemovePackage(packageId);
        }

        /// <summary>
        /// Appends a single query that returns the server's current timestamp.
        /// </summary>
        public void GetCurrentTimeStamp()
        {
            _builder.AppendLine("select current_timestamp;");
        }

        /// <summary>
        /// Binary, lookup and lock-information operations are handled wholly by the map.
        /// </summary>
        public void CopyBinaries()
        {
            _map.CopyBinaries();
        }

        public void DeleteBinaries()
        {
            _map.DeleteBinaries();
        }

        public void ReadBinaries()
        {
            _map.ReadBinaries();
        }

        public void FindPackage()
        {
            _map.FindPackage();
        }

        public void ReadAllCompiled()
        {
            _map.ReadAllCompiled();
        }

        public void FindObject()
        {
            _map.FindObject();
        }

        internal void GetLockDetails()
        {
            _map.GetLockInfo();
        }

        /// <summary>
        /// Builds key=value pairs joined by "; ". The server may carry a port after a comma, e.g.
        /// dbhost,5433 gives host=dbhost; port=5433. User, password and database are inserted
        /// exactly as given.
        /// </summary>
        public void GetConnectionString(string server, string user, string pwd, string dbName)
        {
            string sHost;
            int sPort;
            ParseServer(server, out sHost, out sPort);
            _builder.Append("host=");
            _builder.Append(sHost);
            _builder.Append("; ");
            _builder.Append("port=");
            _builder.Append(sPort.ToString(System.Globalization.CultureInfo.InvariantCulture));
            _builder.Append("; ");
            _builder.Append("user id = ");
            _builder.Append(user);
            _builder.Append("; password = ");
            _builder.Append(pwd);
            _builder.Append("; ");
            _builder.Append("database = ");
            _builder.Append(dbName);
            _builder.Append("; ");
        }

        /// <summary>
        /// Splits host and port at the first comma. With text after the comma, the part before
        /// becomes the host and the rest is parsed as the port; if parsing fails the port is 5432,
        /// PostgreSQL's default. With no comma, or a comma as the last character, the whole string
        /// is the host with port 5432, so "db," keeps its comma.
        /// </summary>
        internal static void ParseServer(string original, out string host, out int port)
        {
            int ix = original.IndexOf(',');
            if (ix >= 0 && ix < original.Length - 1)
            {
                host = original.Substring(0, ix);
                // NumberStyles.Any allows surrounding whitespace, so "db, 5433" still yields port
                // 5433.
                bool success = Int32.TryParse(original.Substring(ix + 1), NumberStyles.Any, CultureInfo.InvariantCulture, out port);
                if (success == false)
                    port = 5432;
            }
            else
            {
                host = original;
                port = 5432;
            }
        }

        /// <summary>
        /// Taking a lock is written only as a commit statement here.
        /// </summary>
        public void Lock()
        {
            _builder.AppendLine("commit;");
        }

        /// <summary>
        /// Appends a commit, then the parameter text followed by a semicolon.
        /// </summary>
        public void ReleaseLock(string parameter)
        {
            _builder.Append(" commit; ");
            _builder.Append(parameter);
            _builder.AppendLine(";");
        }

        public void ReleaseLock()
        {
            // The default parameter starts with --, so after the commit the rest of the line,
            // including the final semicolon, is a SQL comment.
            ReleaseLock("--NO LOCK CAN BE METERED for PostgreSql");
        }
    }
}
