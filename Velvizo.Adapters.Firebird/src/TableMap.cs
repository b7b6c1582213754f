/*
 * Builds Firebird SQL text for a set of bookkeeping tables that record packages, tables, fields,
 * indexes, primary keys, foreign-key relations and compiled binaries, appending each statement to
 * one StringBuilder that the caller supplies and later runs. Nothing here opens a connection: each
 * public method only adds one or more statements, most of them ending in a semicolon, so several
 * calls can be batched into one script. CreateMaps lays down the tables that the other methods
 * write to and read from. Numbers and escaped names are written straight into the text, while the
 * binary methods emit @-parameters that the caller must bind before the text is run.
 */
namespace Velvizo.Adapters.Firebird
{
    using System.Text;

    using Velvizo.Database.Structure;
    using Velvizo.Extensibility.Operation;

    /// <summary>
    /// Holds no state beyond the builder, so one instance can serve any number of calls, and the
    /// statements come out in the order the calls were made.
    /// </summary>
    internal sealed class TableMap
    {
        /// <summary>
        /// Owned by the caller; methods only append to it and never clear or read it, so any text
        /// it already holds stays ahead of the new statements.
        /// </summary>
        private readonly StringBuilder _builder; 

        /// <summary>
        /// The builder is stored as given, with no null check; a null builder fails only at the
        /// first append.
        /// </summary>
        public TableMap(StringBuilder builder)
        {
            this._builder = builder;
        }

        /// <summary>
        /// Emits nine CREATE TABLE statements joined by '; ' into one block with no line breaks
        /// between them, so the caller must run the text as a multi-statement script. The column
        /// and key layouts here must match the INSERT, UPDATE and SELECT column lists in the other
        /// methods.
        /// </summary>
        public void CreateMaps()
        {
            this._builder.Append("CREATE TABLE tablesmap (");

            this._builder.Append("tableId NUMERIC(6) NOT NULL,");

            this._builder.Append("name VARCHAR(50) NOT NULL,");

            this._builder.Append("packageId NUMERIC(6) NOT NULL,");

            // tableId alone is the key, so table ids are unique across all packages, while field,
            // index and relation ids below are numbered per table through composite keys.
            this._builder.Append("PRIMARY KEY (tableId))");

            this._builder.Append("; CREATE TABLE packagesmap (id NUMERIC(6) NOT NULL, name VARCHAR(50) NOT NULL, PRIMARY KEY (id))");

            // Unlike the other tables, binaries is written through bound parameters (see
            // CopyBinaries), and its data column holds raw bytes that are never spliced into the
            // text.
            this._builder.Append("; CREATE TABLE binaries (id NUMERIC(10) NOT NULL PRIMARY KEY, type NUMERIC(6) NOT NULL, packageId NUMERIC(6) NOT NULL, name VARCHAR(60) NOT NULL, data BLOB SUB_TYPE 0)");

            this._builder.Append("; CREATE TABLE fieldsmap (");

            this._builder.Append("tableId NUMERIC(6) NOT NULL,");

            this._builder.Append("id NUMERIC(6) NOT NULL,");

            this._builder.Append("name VARCHAR(50) NOT NULL,");

            this._builder.Append("type NUMERIC(6) NOT NULL,");
            this._builder.Append("len NUMERIC(6) NOT NULL,");
            this._builder.Append("decimals NUMERIC(6) NOT NULL,");

            // These flag columns take 0 or 1, which is exactly what ConvertToSql(bool) writes.
            this._builder.Append("allowNulls NUMERIC(1) NOT NULL,");
            this._builder.Append("autoNumber NUMERIC(1) NOT NULL,");
            this._builder.Append("autoStart NUMERIC(10) NOT NULL,");

            // With (tableId, id) as the key, field id 1 can exist once in every table, and
            // WhereFieldMap has to filter on both columns to reach one row.
            this._builder.Append("CONSTRAINT fldMapPrimaryKey PRIMARY KEY (tableId, id))");

            this._builder.Append("; CREATE TABLE indexesmap (");

            this._builder.Append("tableId NUMERIC(3) NOT NULL,");
            this._builder.Append("id NUMERIC(6) NOT NULL,");

            this._builder.Append("name VARCHAR(50) NOT NULL,");

            // unique is a reserved word in SQL, so the column is double-quoted here and must be
            // quoted the same way in AddIndex and ReadIndexes.
            this._builder.Append("\"unique\" NUMERIC(1) NOT NULL,");

            this._builder.Append("CONSTRAINT idxMapPrimaryKey PRIMARY KEY (tableId, id))");

            this._builder.Append("; CREATE TABLE indexpositions (");

            this._builder.Append("tableId NUMERIC(6) NOT NULL,");
            this._builder.Append("indexId NUMERIC(1) NOT NULL,");

            this._builder.Append("pos NUMERIC(3) NOT NULL,");

            this._builder.Append("fieldId NUMERIC(6) NOT NULL,");

            this._builder.Append("descending NUMERIC(1) NOT NULL,");

            // The key allows one field per position within each index; pos is the column's order
            // in the index, which ReadIndexPositions sorts on.
            this._builder.Append("CONSTRAINT idxPositionPrimaryKey PRIMARY KEY (tableId, indexId, pos))");

            this._builder.Append("; CREATE TABLE primarykeypositions (");

            this._builder.Append("tableId NUMERIC(6) NOT NULL,");

            this._builder.Append("pos NUMERIC(3) NOT NULL,");

            this._builder.Append("fieldId NUMERIC(6) NOT NULL,");
            this._builder.Append("descending NUMERIC(1) NOT NULL,");

            // Positions are keyed by table and pos only, so each table has a single primary-key
            // list, and ClearPrimaryKey removes the whole list at once.
            this._builder.Append("CONSTRAINT pkPositionPrimaryKey PRIMARY KEY (tableId, pos))");

            this._builder.Append("; CREATE TABLE relationsmap (");

            this._builder.Append("tableIdFrom NUMERIC(6) NOT NULL,");
            this._builder.Append("id NUMERIC(6) NOT NULL,");

            this._builder.Append("name VARCHAR(50) NOT NULL,");

            this._builder.Append("tableIdTo NUMERIC(6) NOT NULL,");

            // Relations belong to the table they start from; tableIdTo is not part of the key, so
            // the deletes and reads filter on tableIdFrom.
            this._builder.Append("CONSTRAINT relMapPrimaryKey PRIMARY KEY (tableIdFrom, id))");

            this._builder.Append("; CREATE TABLE relationpositions (");

            this._builder.Append("tableIdFrom NUMERIC(6) NOT NULL,");
            this._builder.Append("relationId NUMERIC(1) NOT NULL,");

            this._builder.Append("pos NUMERIC(3) NOT NULL,");

            this._builder.Append("fieldId NUMERIC(6) NOT NULL,");

            // This last statement ends in ';' with no trailing space or line break, so anything
            // appended next starts on the same line.
            this._builder.Append("CONSTRAINT posMapPrimaryKey PRIMARY KEY (tableIdFrom, relationId, pos));");
        }

        /// <summary>
        /// Writes a long as decimal text using Constants.Culture rather than the thread's culture.
        /// The int arguments passed elsewhere widen to long and land here.
        /// </summary>
        private string ConvertToSql(long value)
        {
            return value.ToString(Constants.Culture);
        }

        /// <summary>
        /// Writes the enum's underlying number, not its name, so fieldsmap.type stores a number;
        /// renumbering DBDataTypes would change how stored rows read back.
        /// </summary>
        private string ConvertToSql(DBDataTypes value)
        {
            return ConvertToSql((long)value);
        }

        /// <summary>
        /// Maps true to "1" and false to "0" for the NUMERIC(1) flag columns.
        /// </summary>
        private string ConvertToSql(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' literal: a'b becomes a''b
        /// and is written as 'a''b'. A null value stays null, and StringBuilder.Append adds nothing
        /// for a null string, so the literal comes out as ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// AppendLine puts a line break after the opening parenthesis, which Firebird treats as
        /// whitespace; for packageId 5 the statement still reads VALUES (5, 'name');.
        /// </summary>
        public void AddPackage(long packageId, string packageName)
        {
            this._builder.Append("INSERT INTO packagesmap ");
            this._builder.AppendLine("(id, name) VALUES (");

            this._builder.Append(ConvertToSql(packageId));
            this._builder.Append(", '");
            this._builder.Append(EscapeSql(packageName));
            this._builder.AppendLine("'); ");
        }

        /// <summary>
        /// Only the packagesmap row changes; tables refer to the package by id, so no other row
        /// needs updating.
        /// </summary>
        public void RenamePackageRecord(long packageId, string newName)
        {
            this._builder.Append("UPDATE ");
            this._builder.Append("packagesmap ");
            this._builder.Append("SET name='");
            this._builder.Append(EscapeSql(newName));
            this._builder.Append("' WHERE id=");
            this._builder.Append(ConvertToSql(packageId));
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Removes only the packagesmap row; tablesmap and binaries rows that carry this packageId
        /// are left as they are.
        /// </summary>
        public void RemovePackage(long packageId)
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append("packagesmap ");
            this._builder.Append("WHERE id=");
            this._builder.Append(ConvertToSql(packageId));
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// The column list is (tableId, packageId, name), so the values follow that order rather
        /// than the table's declared column order.
        /// </summary>
        public void AddTable(long tableId, string tableName, long packageId)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("tablesmap ");
            this._builder.AppendLine("(tableId, packageId, name) VALUES (");
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(packageId));
            this._builder.Append(", '");
            this._builder.Append(EscapeSql(tableName));
            this._builder.AppendLine("'); ");
        }

        /// <summary>
        /// WhereTable adds its own leading space, so the text reads SET name='x'  WHERE tableId=7
        /// with two spaces, which SQL ignores.
        /// </summary>
        public void RenameTable(long tableId, string newName)
        {
            this._builder.Append("UPDATE ");
            this._builder.Append("tablesmap ");
            this._builder.Append("SET name='");
            this._builder.Append(EscapeSql(newName));
            this._builder.Append("' ");
            WhereTable(tableId);
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// No space follows the package id here; the leading space in WhereTable keeps SET
        /// packageId=2 WHERE from running together.
        /// </summary>
        public void MoveTable(long tableId, long newPackageId)
        {
            this._builder.Append("UPDATE ");
            this._builder.Append("tablesmap ");
            this._builder.Append("SET packageId=");
            this._builder.Append(ConvertToSql(newPackageId));
            WhereTable(tableId);
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Clears every map row tied to the table in seven deletes, with the position and map rows
        /// first and the tablesmap row last, so no row is left keyed to a table id that has no
        /// tablesmap entry. Relation rows are matched on tableIdFrom only, so relations from other
        /// tables that point at this one stay, and binaries are not touched.
        /// </summary>
        public void RemoveTable(long tableId)
        {
            // indexes positions table
            DeleteFromTable("indexpositions ", "tableId", tableId);

            // tables indexes map
            DeleteFromTable("indexesmap ", "tableId", tableId);

            // relations positions table
            DeleteFromTable("relationpositions ", "tableIdFrom", tableId);

            // tables relations map
            DeleteFromTable("relationsmap ", "tableIdFrom", tableId);

            // primary key positions table
            DeleteFromTable("primarykeypositions ", "tableId", tableId);

            // tables fields map
            DeleteFromTable("fieldsmap ", "tableId", tableId);

            // tables table
            DeleteFromTable("tablesmap ", "tableId", tableId);

        }

        /// <summary>
        /// The table names passed in carry a trailing space and the text adds ' WHERE ', so two
        /// spaces appear; that is harmless whitespace.
        /// </summary>
        private void DeleteFromTable(string devTableName, string fieldName, long tableId)
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append(devTableName);
            this._builder.Append(" WHERE ");
            this._builder.Append(fieldName);
            this._builder.Append("=");
            this._builder.Append(ConvertToSql(tableId));
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Emits no terminator and starts with a space, so callers can append it straight after a
        /// value and then add ORDER BY, further AND terms or the semicolon.
        /// </summary>
        private void WhereTable(long tableId)
        {
            this._builder.Append(" WHERE tableId=");
            this._builder.Append(ConvertToSql(tableId));
        }

        /// <summary>
        /// Values are written in the order of the column list; for tableId 4, field 2, name qty,
        /// allowNulls true and autoNumber false the row reads (4, 2, 'qty', type, len, decimals, 1,
        /// 0, start).
        /// </summary>
        public void AddField(long tableId, int fieldId, string fieldName, DBDataTypes fieldType, int maxLen, int decimals,
            bool allowNulls, bool autoNumber, int autoStart)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("fieldsmap ");
            this._builder.AppendLine("(tableId, id, name, type, len, decimals, allowNulls, autoNumber, autoStart) VALUES (");

            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(fieldId));
            this._builder.Append(", '");
            this._builder.Append(EscapeSql(fieldName));
            this._builder.Append("', ");
            this._builder.Append(ConvertToSql(fieldType));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(maxLen));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(decimals));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(allowNulls));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(autoNumber));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(autoStart));

            this._builder.AppendLine(");");
        }

        /// <summary>
        /// Rewrites every stored attribute of the field from the specs in one statement, matched by
        /// table id and field.Id; the id itself is never changed.
        /// </summary>
        public void UpdateField(long tableId, IFieldSpecs field)
        {
            this._builder.Append("UPDATE ");
            this._builder.AppendLine("fieldsmap ");

            this._builder.Append("SET name='");
            this._builder.Append(EscapeSql(field.Name));
            this._builder.Append("', type=");
            this._builder.Append(ConvertToSql(field.DataType));
            this._builder.Append(", len=");
            this._builder.Append(ConvertToSql(field.MaxLength));
            this._builder.Append(", decimals=");
            this._builder.Append(ConvertToSql(field.Decimals));
            this._builder.Append(", allowNulls=");
            this._builder.Append(ConvertToSql(field.AllowNulls));
            this._builder.Append(", autoNumber=");
            this._builder.Append(ConvertToSql(field.AutoNumber));
            this._builder.Append(", autoStart=");
            this._builder.Append(ConvertToSql(field.AutonumberStart));
            // This line break separates the SET list from the WHERE clause, which WhereFieldMap
            // writes with no leading space.
            this._builder.AppendLine();
            WhereFieldMap(tableId, field.Id);
            this._builder.AppendLine("; ");
        }

        public void RenameField(long tableId, int fieldId, string newFieldName)
        {
            this._builder.Append("UPDATE ");
            this._builder.Append("fieldsmap ");

            this._builder.Append("SET name='");
            this._builder.Append(EscapeSql(newFieldName));
            this._builder.Append("' ");
            WhereFieldMap(tableId, fieldId);
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Starts with WHERE and no leading space, so each caller ends its previous text with a
        /// space or line break first. tableId is formatted with Constants.Culture directly, which
        /// gives the same text as ConvertToSql(long).
        /// </summary>
        private void WhereFieldMap(long tableId, int fieldId)
        {
            this._builder.Append("WHERE tableId=");
            this._builder.Append(tableId.ToString(Constants.Culture));
            this._builder.Append(" AND id=");
            this._builder.Append(ConvertToSql(fieldId));
        }

        /// <summary>
        /// Removes only the fieldsmap row; any index, primary-key or relation position that names
        /// this fieldId stays.
        /// </summary>
        public void RemoveField(long tableId, int fieldId)
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append("fieldsmap ");
            WhereFieldMap(tableId, fieldId);
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Reads all packages with no ORDER BY, so the row order is up to the database.
        /// </summary>
        public void ReadPackageMap()
        {
            this._builder.Append("SELECT id, name FROM ");
            this._builder.Append("packagesmap ");
            this._builder.AppendLine("; ");
        }

        public void ReadTableMap()
        {
            this._builder.Append("SELECT tableId, name, packageId FROM ");
            this._builder.Append("tablesmap ");
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Selects the columns in a fixed order that any reader of the result must match; with no
        /// ORDER BY, fields come back in database order.
        /// </summary>
        public void ReadFieldMap(long tableId)
        {
            this._builder.Append("SELECT id, name, type, len, decimals, allowNulls, autoNumber, autoStart FROM ");
            this._builder.Append("fieldsmap ");
            WhereTable(tableId);
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// unique is quoted as in CreateMaps, and true is stored as 1.
        /// </summary>
        public void AddIndex(long tableId, int indexId, string indexName, bool unique)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("indexesmap ");
            this._builder.AppendLine("(tableId, id, name, \"unique\") VALUES (");

            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(indexId));
            this._builder.Append(", '");
            this._builder.Append(EscapeSql(indexName));
            this._builder.Append("', ");
            this._builder.Append(ConvertToSql(unique));

            this._builder.AppendLine(");");
        }
        
        public void RenameIndex(long tableId, int indexId, string newName)
        {
            this._builder.Append("UPDATE ");
            this._builder.Append("indexesmap ");

            this._builder.Append("SET name='");
            this._builder.Append(EscapeSql(newName));
            this._builder.Append("' ");
            this._builder.Append("WHERE tableId=");
            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(" AND id=");
            this._builder.Append(ConvertToSql(indexId));
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// Deletes the index's positions before its indexesmap row, filtering the positions on
        /// indexId and the map on id, which are the two names the same value has in those tables.
        /// </summary>
        public void RemoveIndex(long tableId, int indexId)
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append("indexpositions ");
            WhereTable(tableId);
            this._builder.Append(" AND indexId=");
            this._builder.Append(ConvertToSql(indexId));
            this._builder.AppendLine("; ");

            this._builder.Append("DELETE FROM ");
            this._builder.Append("indexesmap ");
            WhereTable(tableId);
            this._builder.Append(" AND id=");
            this._builder.Append(ConvertToSql(indexId));
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// One call adds one column of an index, with pos giving its order; a second call with the
        /// same table, index and pos violates the indexpositions primary key, and that insert fails
        /// when run.
        /// </summary>
        public void AddIndexPos(long tableId, int indexId, int pos, int fieldId, bool desc)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("indexpositions ");
            this._builder.Append("(tableId, indexId, pos, fieldId, descending) VALUES (");

            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(indexId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(pos));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(fieldId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(desc));

            this._builder.AppendLine(");");
        }
        
        /// <summary>
        /// Drops every primary-key position of the table in one statement.
        /// </summary>
        public void ClearPrimaryKey(long tableId)
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append("primarykeypositions ");
            WhereTable(tableId);
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// desc is written as 1 for a descending column.
        /// </summary>
        public void AddPrimaryKeyPosition(long tableId, int position, int fieldId, bool desc)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("primarykeypositions ");
            this._builder.Append("(tableId, pos, fieldId, descending) VALUES (");

            this._builder.Append(ConvertToSql(tableId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(position));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(fieldId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(desc));

            this._builder.AppendLine(");");
        }

        /// <summary>
        /// Only the relation's header row is written; its columns are added one by one with
        /// AddForeignKeyPosition under the same tableIdFrom and fkId.
        /// </summary>
        public void AddForeignKey(long tableIdFrom, int fkId, string fkName, long tableIdTo)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("relationsmap ");
            this._builder.Append("(tableIdFrom, id, name, tableIdTo) VALUES (");

            this._builder.Append(ConvertToSql(tableIdFrom));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(fkId));
            this._builder.Append(", '");
            this._builder.Append(EscapeSql(fkName));
            this._builder.Append("', ");
            this._builder.Append(ConvertToSql(tableIdTo));

            this._builder.AppendLine(");");
        }
        
        /// <summary>
        /// As in RemoveIndex, the positions go first and the relationsmap row last, both matched on
        /// tableIdFrom plus the relation's id.
        /// </summary>
        public void RemoveForeignKey(long tableIdFrom, int fkId)
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append("relationpositions ");
            this._builder.Append("WHERE tableIdFrom=");
            this._builder.Append(ConvertToSql(tableIdFrom));
            this._builder.Append(" AND relationId=");
            this._builder.Append(ConvertToSql(fkId));
            this._builder.AppendLine("; ");

            this._builder.Append("DELETE FROM ");
            this._builder.Append("relationsmap ");
            this._builder.Append("WHERE tableIdFrom=");
            this._builder.Append(ConvertToSql(tableIdFrom));
            this._builder.Append(" AND id=");
            this._builder.Append(ConvertToSql(fkId));
            this._builder.AppendLine("; ");
        }

        public void AddForeignKeyPosition(long tableIdFrom, int fkId, int position, int fieldId)
        {
            this._builder.Append("INSERT INTO ");
            this._builder.Append("relationpositions ");
            this._builder.Append("(tableIdFrom, relationId, pos, fieldId) VALUES (");

            this._builder.Append(ConvertToSql(tableIdFrom));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(fkId));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(position));
            this._builder.Append(", ");
            this._builder.Append(ConvertToSql(fieldId));

            this._builder.AppendLine(");");
        }

        /// <summary>
        /// ORDER BY pos returns the fields in key order, so a reader can rebuild the key by taking
        /// the rows in sequence.
        /// </summary>
        public void ReadPrimaryKey(long tableId)
        {
            this._builder.Append("SELECT pos, fieldId, descending FROM ");
            this._builder.Append("primarykeypositions ");
            WhereTable(tableId);
            this._builder.AppendLine(" ORDER BY pos ;");
        }

        public void ReadIndexes(long tableId)
        {
            this._builder.Append("SELECT id, name, \"unique\" FROM ");
            this._builder.Append("indexesmap ");
            WhereTable(tableId);
            this._builder.AppendLine(" ORDER BY id;");
        }

        /// <summary>
        /// Sorting by indexId and then pos keeps each index's columns together and in order, ready
        /// to pair with the rows from ReadIndexes, which sorts by id.
        /// </summary>
        public void ReadIndexPositions(long tableId)
        {
            this._builder.Append("SELECT indexId, pos, fieldId, descending FROM ");
            this._builder.Append("indexpositions ");
            WhereTable(tableId);
            this._builder.AppendLine(" ORDER BY indexId, pos;");
        }

        public void ReadForeignKeys(long tableId)
        {
            this._builder.Append("SELECT id, name, tableIdTo FROM ");
            this._builder.Append("relationsmap ");
            this._builder.Append("WHERE tableIdFrom=");
            this._builder.Append(ConvertToSql(tableId));
            this._builder.AppendLine(" ORDER BY id ;");
        }

        /// <summary>
        /// Rows come grouped by relation and ordered by position, so they line up with
        /// ReadForeignKeys, which also sorts by id.
        /// </summary>
        public void ReadForeignKeyPositions(long tableId)
        {
            this._builder.Append("SELECT relationId, pos, fieldId FROM ");
            this._builder.Append("relationpositions ");
            this._builder.Append("WHERE tableIdFrom=");
            this._builder.Append(ConvertToSql(tableId));
            this._builder.AppendLine(" ORDER BY relationId, pos ;");
        }

        public void RenameForeignKey(long tableIdFrom, int fkId, string newName)
        {
            this._builder.Append("UPDATE ");
            this._builder.Append("relationsmap ");

            this._builder.Append("SET name='");
            this._builder.Append(EscapeSql(newName));
            this._builder.Append("' ");
            this._builder.Append("WHERE tableIdFrom=");
            this._builder.Append(ConvertToSql(tableIdFrom));
            this._builder.Append(" AND id=");
            this._builder.Append(ConvertToSql(fkId));
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// The id is the primary key, so there is at most one binary row per compiled object. data
        /// is BLOB SUB_TYPE 0, which holds raw bytes rather than text.
        /// </summary>
        public void CopyBinaries()
        {
            // Firebird's UPDATE OR INSERT matches on the primary key when no MATCHING clause is
            // given, so a second call with the same @id overwrites that row instead of failing.
            this._builder.AppendLine("UPDATE OR INSERT INTO binaries (id, type, packageId, name, data) " +
                "VALUES (@id, @cmplType, @pkgId, @name, @byteCode); ");
        }

        public void DeleteBinaries()
        {
            this._builder.Append("DELETE FROM ");
            this._builder.Append("binaries ");
            this._builder.AppendLine("WHERE id=@id; ");
        }

        public void ReadBinaries()
        {
            // Reads one binary by its primary key, which the caller binds as @Id.
            ReadBinaryHeader();
            this._builder.AppendLine("WHERE id=@Id ;");
        }

        /// <summary>
        /// This adds no terminator; the caller completes the statement.
        /// </summary>
        private void ReadBinaryHeader()
        {
            this._builder.AppendLine("SELECT id, type, packageId, name, data ");
            this._builder.Append("FROM binaries ");
        }

        /// <summary>
        /// Compares both sides in upper case, so the package lookup ignores letter case.
        /// @Name is a parameter the caller must bind.
        /// </summary>
        public void FindPackage()
        {
            this._builder.Append("SELECT id FROM ");
            this._builder.AppendLine("packagesmap WHERE UPPER(name)=UPPER(@Name) ;");
        }

        public void ReadAllCompiled()
        {
            // With no WHERE clause this returns every row of binaries.
            ReadBinaryHeader();
            this._builder.AppendLine("; ");
        }

        /// <summary>
        /// An exact, case-sensitive match on the name within a package. @PackageId and @Name are
        /// parameters the caller must bind.
        /// </summary>
        public void FindObject()
        {
            this._builder.Append("SELECT id FROM ");
            this._builder.AppendLine("binaries WHERE packageId=@PackageId AND name=@Name ;");
        }
    }
}
