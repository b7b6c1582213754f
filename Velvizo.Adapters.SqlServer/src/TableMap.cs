/*
 * Builds SQL text for a catalog of databases, tables, fields, indexes, primary keys, foreign keys
 * and stored binary blobs, and appends it to a StringBuilder that the caller supplies. No
 * statement is run here. Each public method appends one or more statements, and the buffer is
 * never cleared, so successive calls build up a single batch that the caller executes. Most values
 * are written straight into the SQL as literals, with strings single-quoted and their quotes
 * doubled. The binary and lookup methods instead use @name and @data placeholders, which the
 * caller must bind. Delete methods remove child rows before parent rows so the declared references
 * stay satisfied.
 */
using System;
using System.Text;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.SqlServer
{
    /// <summary>
    /// Keeps no state except the shared buffer, so each public method only appends SQL text and
    /// returns nothing.
    /// </summary>
    internal sealed class TableMap
    {
        /// <summary>
        /// Owned by the caller and never reset here, so text appended by earlier calls stays ahead
        /// of later statements in the same buffer.
        /// </summary>
        private readonly StringBuilder _builder;
        /// <summary>
        /// Stores the reference unchanged. A null builder is not checked here and only fails at the
        /// first append.
        /// </summary>
        public TableMap(StringBuilder builder)
        {
            _builder = builder;
        }
        /// <summary>
        /// Appends nine CREATE TABLE statements back to back with no line breaks between them. The
        /// order matters: Databases comes before Tables, Tables comes before every table that
        /// references it, and Fields and ForeignKeys come before ForeignKeysPositions, which
        /// references both of them.
        /// </summary>
        public void CreateMaps()
        {
            _builder.Append("CREATE TABLE Databases(key INTEGER NOT NULL CONSTRAINT PK_Packages PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL);");
            _builder.Append("CREATE TABLE Tables(key INTEGER NOT NULL CONSTRAINT PK_Tables PRIMARY KEY AUTOINCREMENT, database INTEGER NOT NULL CONSTRAINT FK_Tables_Database REFERENCES Databases(key), name TEXT NOT NULL);");
            // Fields is keyed by the pair (tablekey, column), so a column number only has to be
            // unique within its own table. ForeignKeysPositions points at this same pair.
            _builder.Append("CREATE TABLE Fields(tablekey INTEGER NOT NULL CONSTRAINT FK_Fields_Table REFERENCES Tables(key), column INTEGER NOT NULL, name Text NOT NULL, type INTEGER NOT NULL, maxlength INTEGER NOT NULL, decimals INTEGER NOT NULL, allownulls INTEGER NOT NULL, autonumber INTEGER NOT NULL, autostart INTEGER NOT NULL, PRIMARY KEY(tablekey, column));");
            // unique is wrapped in brackets because it is a reserved word. The same bracketed form
            // is used in AddIndex and ReadIndexes.
            _builder.Append("CREATE TABLE Indexes(tablekey INTEGER NOT NULL CONSTRAINT FK_Indexes_Table REFERENCES Tables(key), key INTEGER NOT NULL, name Text NOT NULL, [unique] INTEGER NOT NULL, PRIMARY KEY(tablekey, key));");
            _builder.Append("CREATE TABLE IndexPositions(tablekey INTEGER NOT NULL CONSTRAINT FK_IndexPositions_Table REFERENCES Tables(key), indexkey INTEGER NOT NULL, position INTEGER NOT NULL, fieldkey INTEGER NOT NULL, descending INTEGER NOT NULL, PRIMARY KEY(tablekey, indexkey, position));");
            _builder.Append("CREATE TABLE PrimaryKeyPositions(tablekey INTEGER NOT NULL CONSTRAINT PK_PrimaryKeyPositions_Table REFERENCES Tables(key), position INTEGER NOT NULL, fieldkey INTEGER NOT NULL, descending INTEGER NOT NULL, PRIMARY KEY(tablekey, position));");
            _builder.Append("CREATE TABLE ForeignKeys(tableFrom INTEGER NOT NULL CONSTRAINT FK_ForeignKeys_TableFrom REFERENCES Tables(key), key INTEGER NOT NULL, name TEXT NOT NULL, tableTo INTEGER NOT NULL CONSTRAINT FK_ForeignKeys_TableTo REFERENCES Tables(key), PRIMARY KEY(tableFrom, key));");
            // The two composite constraints tie each position row both to a foreign key of the
            // same source table and to a field of that source table.
            _builder.Append("CREATE TABLE ForeignKeysPositions(tableFrom INTEGER NOT NULL CONSTRAINT FK_ForeignKeysPositions_TableFrom REFERENCES Tables(key), foreignkey INTEGER NOT NULL, position INTEGER NOT NULL, field INTEGER NOT NULL, PRIMARY KEY(tableFrom, foreignkey, position), CONSTRAINT FK_ForeignKeysPositions_ForeignKeys FOREIGN KEY(tableFrom, foreignkey) REFERENCES ForeignKeys(tableFrom, key), CONSTRAINT FK_ForeignKeysPositions_Fields FOREIGN KEY(tableFrom, field) REFERENCES Fields(tablekey, column));");
            // serno is generated by the engine and database may be null, so a blob row can exist
            // without a matching Databases entry.
            _builder.Append("CREATE TABLE Submodules (serno INTEGER PRIMARY KEY AUTOINCREMENT, database INTEGER REFERENCES Databases(key), data BLOB NOT NULL);");
        }

        /// <summary>
        /// The "D" format gives plain decimal digits with no group separators, for example 1234
        /// becomes "1234" and -7 becomes "-7".
        /// </summary>
        private string ConvertToSql(long value)
        {
            return value.ToString("D");
        }

        private string ConvertToSql(int value)
        {
            return value.ToString("D");
        }

        /// <summary>
        /// The enum is written as its underlying integer, so the type column holds the numeric
        /// value of the DBDataTypes member.
        /// </summary>
        private string ConvertToSql(DBDataTypes value)
        {
            return ConvertToSql((int)value);
        }

        /// <summary>
        /// Booleans become 1 or 0 to fit the INTEGER flag columns such as allownulls, [unique] and
        /// descending.
        /// </summary>
        private string ConvertToSql(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside the surrounding quotes that callers
        /// append. For example, it's becomes it''s. A null string returns null, and
        /// StringBuilder.Append adds nothing for null, so the literal comes out as ''.
        /// </summary>
        private string ConvertToSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes the key explicitly instead of letting AUTOINCREMENT assign it. For example, (5,
        /// "Main") produces INSERT INTO Databases (key,name), then a line break, then VALUES
        /// (5,'Main');
        /// </summary>
        public void AddPackage(long packageId, string packageName)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("Databases");
            _builder.AppendLine(" (key,name)");
            _builder.Append("VALUES (");
            _builder.Append(this.ConvertToSql(packageId));
            _builder.Append(",'");
            _builder.Append(this.ConvertToSql(packageName));
            _builder.AppendLine("');");
        }

        /// <summary>
        /// Changes only the name of the one Databases row whose key matches.
        /// </summary>
        public void RenamePackageRecord(long packageId, string newName)
        {
            _builder.Append("UPDATE ");
            _builder.Append("Databases");
            _builder.Append(" SET name='");
            _builder.Append(this.ConvertToSql(newName));
            _builder.Append("' WHERE key=");
            _builder.Append(this.ConvertToSql(packageId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Emits a single DELETE on Databases. No statement for Tables or Submodules is added here.
        /// </summary>
        public void RemovePackage(long packageId)
        {
            _builder.Append("DELETE FROM ");
            _builder.Append("Databases");
            _builder.Append(" WHERE key=");
            _builder.Append(this.ConvertToSql(packageId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// The parameter order differs from the column order. Values are written as tableId,
        /// packageId and then the quoted tableName, to match the list (key,database,name).
        /// </summary>
        public void AddTable(long tableId, string tableName, long packageId)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("Tables");
            _builder.AppendLine(" (key,database,name)");
            _builder.Append("VALUES (");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(packageId));
            _builder.Append(",'");
            _builder.Append(this.ConvertToSql(tableName));
            _builder.AppendLine("');");
        }

        /// <summary>
        /// The WHERE clause is built by string concatenation, but the result is the same as
        /// appending the pieces separately.
        /// </summary>
        public void RenameTable(long tableId, string newName)
        {
            _builder.Append("UPDATE ");
            _builder.Append("Tables");
            _builder.Append(" SET name='");
            _builder.Append(this.ConvertToSql(newName));
            _builder.Append("'");
            _builder.Append(" WHERE key=" + this.ConvertToSql(tableId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Changes the database column of the table row, which moves the table to another package
        /// without touching its fields or keys.
        /// </summary>
        public void MoveTable(long tableId, long newPackageId)
        {
            _builder.Append("UPDATE ");
            _builder.Append("Tables");
            _builder.Append(" SET database=");
            _builder.Append(this.ConvertToSql(newPackageId));
            _builder.Append(" WHERE key=" + this.ConvertToSql(tableId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Deletes children before parents. IndexPositions goes before Indexes, and
        /// ForeignKeysPositions goes before ForeignKeys and Fields because it references both.
        /// PrimaryKeyPositions and Fields come before the Tables row itself. Reordering these
        /// statements would delete rows that other rows still reference.
        /// </summary>
        public void RemoveTable(long tableId)
        {
            this.DeleteFromTable("IndexPositions", "tablekey", tableId);
            this.DeleteFromTable("Indexes", "tablekey", tableId);
            this.DeleteFromTable("ForeignKeysPositions", "tableFrom", tableId);
            this.DeleteFromTable("ForeignKeys", "tableFrom", tableId);
            this.DeleteFromTable("PrimaryKeyPositions", "tablekey", tableId);
            this.DeleteFromTable("Fields", "tablekey", tableId);
            this.DeleteFromTable("Tables", "key", tableId);
        }

        /// <summary>
        /// The table and column names are appended as-is, without quote handling, and only the id
        /// is formatted. For example, ("Fields", "tablekey", 12) produces DELETE FROM Fields WHERE
        /// tablekey=12;
        /// </summary>
        private void DeleteFromTable(string devTableName, string fieldName, long tableId)
        {
            _builder.Append("DELETE FROM ");
            _builder.Append(devTableName);
            _builder.Append(" WHERE ");
            _builder.Append(fieldName);
            _builder.Append("=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Appends the clause with a leading space and no terminator, so the caller must finish the
        /// statement. ReadFieldMap adds the semicolon.
        /// </summary>
        private void WhereTable(long tableId)
        {
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
        }

        /// <summary>
        /// Takes fieldId as long, while the update, rename and remove methods take it as int. The
        /// values follow the column list exactly, with only the name quoted and every other value
        /// numeric.
        /// </summary>
        public void AddField(long tableId, long fieldId, string fieldName, DBDataTypes fieldType, int maxLen, int decimals, bool allowNulls, bool autoNumber, int autoStart)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("Fields");
            _builder.AppendLine(" (tablekey,column,name,type,maxlength,decimals,allownulls,autonumber,autostart)");
            _builder.Append("VALUES (");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(fieldId));
            _builder.Append(",'");
            _builder.Append(this.ConvertToSql(fieldName));
            _builder.Append("',");
            _builder.Append(this.ConvertToSql(fieldType));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(maxLen));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(decimals));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(allowNulls));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(autoNumber));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(autoStart));
            _builder.AppendLine(");");
        }

        /// <summary>
        /// Overwrites every non-key column from the IFieldSpecs values and selects the row by
        /// tableId together with field.Id. The embedded line breaks only lay out the text and do
        /// not change the SQL.
        /// </summary>
        public void UpdateField(long tableId, IFieldSpecs field)
        {
            _builder.Append("UPDATE ");
            _builder.AppendLine("Fields");
            _builder.Append("   SET name='");
            _builder.Append(ConvertToSql(field.Name));
            _builder.Append("'\r\n   ,type=");
            _builder.Append(ConvertToSql(field.DataType));
            _builder.Append("\r\n   ,maxlength=");
            _builder.Append(ConvertToSql(field.MaxLength));
            _builder.Append("\r\n   ,decimals=");
            _builder.Append(ConvertToSql(field.Decimals));
            _builder.Append("\r\n   ,allownulls=");
            _builder.Append(ConvertToSql(field.AllowNulls));
            _builder.Append("\r\n   ,autonumber=");
            _builder.Append(ConvertToSql(field.AutoNumber));
            _builder.Append("\r\n   ,autostart=");
            _builder.Append(ConvertToSql(field.AutonumberStart));
            _builder.AppendLine();
            this.WhereFieldMap(tableId, field.Id);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Changes only the name and matches the row through the same (tablekey, column) pair as
        /// UpdateField and RemoveField.
        /// </summary>
        public void RenameField(long tableId, int fieldId, string newFieldName)
        {
            _builder.Append("UPDATE ");
            _builder.Append("Fields");
            _builder.Append(" SET name='");
            _builder.Append(this.ConvertToSql(newFieldName));
            _builder.Append("'");
            this.WhereFieldMap(tableId, fieldId);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Formats tableId directly with "D", which gives the same text as the long overload of
        /// ConvertToSql. For example, (3, 2) produces " WHERE tablekey=3 AND column=2". The leading
        /// space lets this follow a closing quote.
        /// </summary>
        private void WhereFieldMap(long tableId, int fieldId)
        {
            _builder.Append(" WHERE tablekey=");
            _builder.Append(tableId.ToString("D"));
            _builder.Append(" AND column=");
            _builder.Append(this.ConvertToSql(fieldId));
        }

        /// <summary>
        /// The extra space added before WhereFieldMap's own leading space leaves two spaces in the
        /// SQL, which does no harm.
        /// </summary>
        public void RemoveField(long tableId, int fieldId)
        {
            _builder.Append("DELETE FROM ");
            _builder.Append("Fields");
            _builder.Append(" ");
            this.WhereFieldMap(tableId, fieldId);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Read methods only append SELECT text. The caller reads the columns of each result set in
        /// the order listed here.
        /// </summary>
        public void ReadPackageMap()
        {
            _builder.Append("SELECT key,name FROM ");
            _builder.Append("Databases");
            _builder.AppendLine(";");
        }

        public void ReadTableMap()
        {
            _builder.Append("SELECT key,database,name FROM ");
            _builder.Append("Tables");
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Restricts the result to one table through WhereTable. No ORDER BY is added, so the row
        /// order is whatever the engine returns.
        /// </summary>
        public void ReadFieldMap(long tableId)
        {
            _builder.Append("SELECT column,name,type,maxlength,decimals,allownulls,autonumber,autostart FROM ");
            _builder.Append("Fields");
            this.WhereTable(tableId);
            _builder.AppendLine(";");
        }

        /// <summary>
        /// The unique flag is stored as 1 or 0 in the bracketed [unique] column.
        /// </summary>
        public void AddIndex(long tableId, int indexId, string indexName, bool unique)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("Indexes");
            _builder.AppendLine(" (tablekey,key,name,[unique])");
            _builder.Append("VALUES (");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(indexId));
            _builder.Append(",'");
            _builder.Append(this.ConvertToSql(indexName));
            _builder.Append("',");
            _builder.Append(this.ConvertToSql(unique));
            _builder.AppendLine(");");
        }

        /// <summary>
        /// Matches the index by both tablekey and key, because index keys are unique only within a
        /// table.
        /// </summary>
        public void RenameIndex(long tableId, int indexId, string newName)
        {
            _builder.Append("UPDATE ");
            _builder.Append("Indexes");
            _builder.Append(" SET name='");
            _builder.Append(this.ConvertToSql(newName));
            _builder.Append("' WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(" AND key=");
            _builder.Append(this.ConvertToSql(indexId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Emits two statements, deleting the IndexPositions rows before the Indexes row so that no
        /// positions are left pointing at a removed index.
        /// </summary>
        public void RemoveIndex(long tableId, int indexId)
        {
            _builder.Append("DELETE FROM ");
            _builder.Append("IndexPositions");
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(" AND indexkey=");
            _builder.Append(this.ConvertToSql(indexId));
            _builder.AppendLine(";");
            _builder.Append("DELETE FROM ");
            _builder.Append("Indexes");
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(" AND key=");
            _builder.Append(this.ConvertToSql(indexId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// Adds one row per indexed column. The pos value sets the order in which
        /// ReadIndexPositions returns the columns. The pair (tablekey, indexkey, position) is the
        /// primary key, so repeating a position for the same index fails.
        /// </summary>
        public void AddIndexPos(long tableId, int indexId, int pos, int fieldId, bool desc)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("IndexPositions");
            _builder.Append(" (tablekey,indexkey,position,fieldkey,descending) VALUES (");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(indexId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(pos));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(fieldId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(desc));
            _builder.AppendLine(");");
        }

        /// <summary>
        /// To redefine a primary key, call this first and then call AddPrimaryKeyPosition for each
        /// column. Because (tablekey, position) is the key, inserting a position that already
        /// exists without clearing would conflict.
        /// </summary>
        public void ClearPrimaryKey(long tableId)
        {
            _builder.Append("DELETE FROM ");
            _builder.Append("PrimaryKeyPositions");
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// desc is stored as 1 or 0 in the descending column for this key position.
        /// </summary>
        public void AddPrimaryKeyPosition(long tableId, int position, int fieldId, bool desc)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("PrimaryKeyPositions");
            _builder.Append(" (tablekey,position,fieldkey,descending) VALUES (");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(position));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(fieldId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(desc));
            _builder.AppendLine(");");
        }

        /// <summary>
        /// The foreign key row must be written before any of its AddForeignKeyPosition rows,
        /// because positions reference ForeignKeys through (tableFrom, key).
        /// </summary>
        public void AddForeignKey(long tableIdFrom, int fkId, string fkName, long tableIdTo)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("ForeignKeys");
            _builder.Append(" (tableFrom,key,name,tableTo) VALUES (");
            _builder.Append(this.ConvertToSql(tableIdFrom));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(fkId));
            _builder.Append(",'");
            _builder.Append(this.ConvertToSql(fkName));
            _builder.Append("',");
            _builder.Append(this.ConvertToSql(tableIdTo));
            _builder.AppendLine(");");
        }

        /// <summary>
        /// Deletes the positions first and then the key row, which is the reverse of the order in
        /// which they are added.
        /// </summary>
        public void RemoveForeignKey(long tableIdFrom, int fkId)
        {
            _builder.Append("DELETE FROM ");
            _builder.Append("ForeignKeysPositions");
            _builder.Append(" WHERE tableFrom=");
            _builder.Append(this.ConvertToSql(tableIdFrom));
            _builder.Append(" AND foreignkey=");
            _builder.Append(this.ConvertToSql(fkId));
            _builder.AppendLine(";");
            _builder.Append("DELETE FROM ");
            _builder.Append("ForeignKeys");
            _builder.Append(" WHERE tableFrom=");
            _builder.Append(this.ConvertToSql(tableIdFrom));
            _builder.Append(" AND key=");
            _builder.Append(this.ConvertToSql(fkId));
            _builder.AppendLine(";");
        }

        /// <summary>
        /// The field must already exist in Fields for tableIdFrom, because the (tableFrom, field)
        /// pair is constrained against Fields(tablekey, column).
        /// </summary>
        public void AddForeignKeyPosition(long tableIdFrom, int fkId, int position, int fieldId)
        {
            _builder.Append("INSERT INTO ");
            _builder.Append("ForeignKeysPositions");
            _builder.Append(" (tableFrom,foreignkey,position,field) VALUES (");
            _builder.Append(this.ConvertToSql(tableIdFrom));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(fkId));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(position));
            _builder.Append(",");
            _builder.Append(this.ConvertToSql(fieldId));
            _builder.AppendLine(");");
        }

        /// <summary>
        /// Sorts by position so the caller can rebuild the key columns in sequence.
        /// </summary>
        public void ReadPrimaryKey(long tableId)
        {
            _builder.Append("SELECT position,fieldkey,descending FROM ");
            _builder.Append("PrimaryKeyPositions");
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(" ORDER BY position;");
        }

        /// <summary>
        /// Sorted by key, so it can be read side by side with ReadIndexPositions, whose rows are
        /// grouped by indexkey in the same order.
        /// </summary>
        public void ReadIndexes(long tableId)
        {
            _builder.Append("SELECT key,name,[unique] FROM ");
            _builder.Append("Indexes");
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(" ORDER BY key;");
        }

        /// <summary>
        /// Sorting by indexkey and then position keeps the columns of each index together and in
        /// order. For example, index 1 at positions 0 and 1 comes before any row of index 2.
        /// </summary>
        public void ReadIndexPositions(long tableId)
        {
            _builder.Append("SELECT indexkey,position,fieldkey,descending FROM ");
            _builder.Append("IndexPositions");
            _builder.Append(" WHERE tablekey=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(" ORDER BY indexkey,position;");
        }

        /// <summary>
        /// Returns every foreign key where this table is the source, together with the id of the
        /// target table in tableTo.
        /// </summary>
        public void ReadForeignKeys(long tableId)
        {
            _builder.Append("SELECT key,name,tableTo FROM ");
            _builder.Append("ForeignKeys");
            _builder.Append(" WHERE tableFrom=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(" ORDER BY key;");
        }

        /// <summary>
        /// Sorted by foreignkey and then position, which matches the order of ReadForeignKeys so
        /// the two result sets can be merged in one pass.
        /// </summary>
        public void ReadForeignKeyPositions(long tableId)
        {
            _builder.Append("SELECT foreignkey,position,field FROM ");
            _builder.Append("ForeignKeysPositions");
            _builder.Append(" WHERE tableFrom=");
            _builder.Append(this.ConvertToSql(tableId));
            _builder.AppendLine(" ORDER BY foreignkey,position;");
        }

        /// <summary>
        /// Matches the row by source table and key number, the same pair that RemoveForeignKey
        /// uses.
        /// </summary>
        public void RenameForeignKey(long tableIdFrom, int fkId, string newName)
        {
            _builder.Append("UPDATE ");
            _builder.Append("ForeignKeys");
            _builder.Append(" SET name='");
            _builder.Append(this.ConvertToSql(newName));
            _builder.Append("' WHERE tableFrom=");
            _builder.Append(this.ConvertToSql(tableIdFrom));
            _builder.Append(" AND key=");
            _builder.Append(this.ConvertToSql(fkId));
            _builder.AppendLine(";");
        }

        public void CopyBinaries()
        {
            _builder.Append("UPDATE ");
            _builder.Append("Submodules");
            _builder.AppendLine(" SET data=@data");
            _builder.AppendLine("    WHERE serno=(");
            _builder.AppendLine("        SELECT serno FROM Submodules JOIN Databases ON Submodules.database = Databases.key WHERE name=@name");
            _builder.AppendLine("    );");
            _builder.Append("INSERT INTO ");
            _builder.Append("Submodules");
            _builder.AppendLine(" (database,data) SELECT");
            _builder.AppendLine("    (SELECT key FROM Databases WHERE name=@name)");
            _builder.AppendLine("    ,@data WHERE NOT EXISTS (SELECT serno FROM Submodules JOIN Databases ON Submodules.database = Databases.key WHERE name=@name);");
        }

        public void DeleteBinaries()
        {
            _builder.Append("DELETE FROM ");
            _builder.Append("Submodules");
            _builder.AppendLine(" WHERE database=(SELECT key FROM Databases WHERE name=@name);");
        }

        /// <summary>
        /// Adds a filter on data to the shared SELECT header and ends the statement.
        /// </summary>
        public void ReadBinaries()
        {
            ReadBinaryHeader();
            _builder.AppendLine(" WHERE data IS NOT NULL;");
        }

        /// <summary>
        /// Leaves the statement open without a terminator. Each caller must append either a WHERE
        /// clause or a semicolon.
        /// </summary>
        private void ReadBinaryHeader()
        {
            _builder.AppendLine("SELECT data");
            _builder.Append("    FROM ");
            _builder.Append("Submodules");
        }

        public void FindPackage()
        {
            _builder.Append("SELECT key,name FROM ");
            _builder.Append("Databases");
            _builder.AppendLine(" WHERE name=@name;");
        }

        /// <summary>
        /// Ends the shared header at once, so it returns data from every Submodules row.
        /// </summary>
        public void ReadAllCompiled()
        {
            ReadBinaryHeader();
            _builder.AppendLine(";");
        }

        public void FindObject()
        {
            _builder.Append("SELECT data FROM ");
            _builder.Append("Submodules");
            _builder.AppendLine(" JOIN Databases ON Submodules.database = Databases.key WHERE name=@name;");
        }
    }
}
