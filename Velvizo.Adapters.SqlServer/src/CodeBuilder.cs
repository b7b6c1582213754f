/*
 * Builds SQL Server scripts in one StringBuilder: creating and dropping databases, creating,
 * renaming and dropping tables, columns, keys and indexes, plus lock checks, a timestamp query and
 * a connection string. Each schema call appends its Transact-SQL and then reports the same change
 * to _map, so the script and the map records are produced together. Callers make a series of
 * calls, read the text with ToString and call Clear before starting the next script. Constraint
 * and index names are built from the table id plus the spec name with pk_, fk_, idx_ and dc_
 * prefixes, so drops and renames rebuild exactly the names that creation emitted.
 */
namespace Velvizo.Adapters.SqlServer {
	using Velvizo.Database.Operation;
	using Velvizo.Database.Structure;
	using Velvizo.Extensibility.Operation;
	using System;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using static Velvizo.Extensibility.Operation.Cell;

	internal sealed class CodeBuilder {
		/// <summary>
		/// Used by CreateBlankDatabase whenever the caller passes a null or empty collation name.
		/// </summary>
		public const string DefaultCollation = "Latin1_General_CS_AI";
		public const int DefaultTimeout = 500;
		private readonly StringBuilder _builder;
		private readonly TableMap _map;

		/// <summary>
		/// _map is handed the same StringBuilder that holds this class's statements.
		/// </summary>
		public CodeBuilder() : base() {
			_builder = new StringBuilder();
			_map = new TableMap(_builder);
		}

		/// <summary>
		/// Returns everything appended since the last Clear without emptying the buffer, so calling
		/// it twice gives the same text.
		/// </summary>
		public override string ToString() {
			return _builder.ToString();
		}

		/// <summary>
		/// Text keeps accumulating across calls until this runs, including a connection string from
		/// GetConnectionString.
		/// </summary>
		public void Clear() {
			_builder.Clear();
		}

		/// <summary>
		/// Example: name Shop and collation null give "USE MASTER; CREATE DATABASE Shop  COLLATE
		/// Latin1_General_CS_AI; ".
		/// </summary>
		public void CreateBlankDatabase(string name, string collationName) {
			_builder.Append("USE MASTER; CREATE DATABASE ").Append(name).Append(" ");
			var collate = collationName;
			if (string.IsNullOrEmpty(collate))
				collate = CodeBuilder.DefaultCollation;
			_builder.Append(" COLLATE ").Append(collate).AppendLine("; ");
		}

		/// <summary>
		/// The USE line is appended before CreateMaps, so whatever the map setup adds to the shared
		/// buffer follows the switch to the new database.
		/// </summary>
		public void FormatBlankDatabase(string name) {
			_builder.Append("USE ").Append(name).AppendLine("; ");
			_map.CreateMaps();
		}

		public void DropDatabase(string name) {
			_builder.Append("USE MASTER; DROP DATABASE ").Append(name).AppendLine("; ");
		}

		/// <summary>
		/// Emits CREATE TABLE, then the map records, then each index as its own CREATE INDEX after
		/// the closing ");", since an index needs the table to exist. With includeFKs false the
		/// table gets no foreign keys or foreign-key map rows, and CreateForeignKey can add them
		/// once the referenced tables exist.
		/// </summary>
		public void CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs) {
			var tableSpecs = dbSpecs.Tables[tableId];
			_builder.Append("CREATE TABLE ").Append(tableSpecs.FullName).AppendLine(" (");
			// Every table gets this column ahead of the spec fields; AddTableMaps only records
			// Fields, so it never appears in the field map.
			_builder.AppendLine("    HKey timestamp not null,");

			CreateTableFieldsSql(tableSpecs);
			CreateTablePrimaryKey(tableSpecs);

			// Add foreign keys
			if (includeFKs) {
				AddForeignKeys(dbSpecs, tableSpecs);
			}

			_builder.AppendLine(");");
			AddTableMaps(tableSpecs, includeFKs);
			AddIndexes(tableSpecs);
		}

		private void CreateTableFieldsSql(Velvizo.Database.Structure.ITableSpecs table) {
			// Each column line ends with a comma because the primary key constraint is always
			// written after the last column.
			foreach(int fId in table.Fields.Keys) {
				var fieldSpecs = table.Fields[fId];
				_builder.Append("    ").Append(fieldSpecs.Name).Append(" ");
				AddFieldDefinition(fieldSpecs);
				AddFieldDefaultConstraint(table.Id, fieldSpecs);
				_builder.AppendLine(",");
			}
		}

		private void AddFieldDefinition(IFieldSpecs fieldSpecs) {
			var typeName = FieldTypeName(fieldSpecs, true);
			_builder.Append(typeName);
			if(!fieldSpecs.AllowNulls) {
				_builder.Append(" NOT NULL");
			}
		}

		/// <summary>
		/// Only NOT NULL columns that are not identity columns get a default, named
		/// dc_&lt;tableId&gt;_&lt;field&gt;; for example a NOT NULL numeric Qty in table 7 gets "
		/// CONSTRAINT dc_7_Qty DEFAULT 0".
		/// </summary>
		private void AddFieldDefaultConstraint(long tableId, IFieldSpecs fieldSpecs) {
			if(!fieldSpecs.AllowNulls && !fieldSpecs.AutoNumber) {
				_builder.Append(" CONSTRAINT "); 
				_builder.Append(this.FieldDefaultConstraintName(tableId, fieldSpecs.Name));
				_builder.Append(" DEFAULT ");
				_builder.Append(DataTypeDefault(fieldSpecs.DataType));
			}
		}

		/// <summary>
		/// Also used by AddDefaultConstraint, so a default added later matches one written at
		/// creation. Dates use style 101 (mm/dd/yyyy), which reads '01/01/0001' as January 1 of
		/// year 1.
		/// </summary>
		public static string DataTypeDefault(DBDataTypes type) {
			switch(type) {
			case DBDataTypes.DBTypeBool:
			case DBDataTypes.DBTypeNumeric:
				return "0";
			case DBDataTypes.DBTypeDate:
			case DBDataTypes.DBTypeInstant:
				return "CONVERT(datetime2, '01/01/0001', 101)";
			case DBDataTypes.DBTypeString:
				return "''";
			case DBDataTypes.DBTypeBinary:
				return "0";
			// Any type not listed above lands here; it is passed with DBTypeTime to
			// CheckExpectedValue, and the time default is returned afterwards.
			default:
				CheckExpectedValue(DBDataTypes.DBTypeTime, type);
				return "CONVERT(time, '00:00:00.0000000', 8)";
			}
		}

		private void CreateTablePrimaryKey(ITableSpecs specs) {
			_builder.Append("    CONSTRAINT ");
			AddPrimaryKey(specs, specs.PrimaryKey);
		}

		private void AddPrimaryKey(ITableSpecs tableSpecs, IPrimaryKeySpecs pkSpecs) {
			bool first = true;
			// The name is PrimaryKeyName, pk_42 for table 42, the name DropPrimaryKey drops.
			_builder.Append(PrimaryKeyName(tableSpecs.Id)); 
			_builder.Append(" PRIMARY KEY CLUSTERED (");
			// Columns follow Positions order and a comma precedes each column but the first, so Id
			// then descending Code gives "        Id ,        Code DESC".
			for(int i = 0; i < pkSpecs.Positions.Count; i++) {
				IIndexPositionSpecs itemSpecs = pkSpecs.Positions[i];
				var fieldSpecs = tableSpecs.Fields[itemSpecs.FieldId];
				if(!first){
					_builder.Append(",");
				}
				first = false;
				_builder.Append("        ");
				_builder.Append(fieldSpecs.Name).Append(" ");
				if (itemSpecs.Descending) {
					_builder.Append("DESC");
				}
			}
			_builder.Append("    )");
		}

		private void AddForeignKeyFieldsFrom(ITableSpecs tableSpecs, IForeignKeySpecs specs) {
			bool first = true;
			foreach(var fId in specs.Fields) {
				if(!first) {
					_builder.Append(",");
				}
				first = false;
				var fieldSpecs = tableSpecs.Fields[fId];
				_builder.Append("        ");
				_builder.Append(fieldSpecs.Name).Append(" ");
			}
		}

		/// <summary>
		/// Each target table is looked up in dbSpecs by TableTo, so every referenced table must be
		/// present in the database specs.
		/// </summary>
		private void AddForeignKeys(IDatabaseSpecs dbSpecs, ITableSpecs specs) {
			foreach(IForeignKeySpecs fkSpecs in specs.ForeignKeys.Values) {
				var foreignSpecs = dbSpecs.Tables[fkSpecs.TableTo];
				CreateTableForeignKey(specs, fkSpecs, foreignSpecs);
			}
		}

		/// <summary>
		/// The leading comma and line break close the previous constraint line inside the CREATE
		/// TABLE body.
		/// </summary>
		private void CreateTableForeignKey(
				ITableSpecs specs, IForeignKeySpecs foreignSpecs, ITableSpecs tableToSpecs) {
			_builder.AppendLine(",");
			_builder.Append("    CONSTRAINT ");
			AddForeignKey(specs, foreignSpecs, tableToSpecs);
		}

		/// <summary>
		/// Adds one foreign key to an existing table with ALTER TABLE and writes its map rows, the
		/// path used for tables created with includeFKs false.
		/// </summary>
		public void CreateForeignKey(ITableSpecs tableSpecs, IForeignKeySpecs fkSpecs, ITableSpecs foreignTableSpecs) {
			_builder.Append("ALTER TABLE ").Append(tableSpecs.FullName).AppendLine(" ADD CONSTRAINT ");
			_builder.Append("        ");	
			AddForeignKey(tableSpecs, fkSpecs, foreignTableSpecs);
			_builder.AppendLine(";");
			AddForeignKeyMap(tableSpecs, fkSpecs);
		}
		
		private void AddForeignKey(
				ITableSpecs specs, IForeignKeySpecs foreignSpecs, ITableSpecs tableToSpecs) {
			var tableToName = tableToSpecs.FullName;
			// The emitted name is ForeignKeyName, e.g. fk_42_Owner for table 42, the name
			// DropForeignKey and RenameForeignKey use.
			_builder.Append(
				ForeignKeyName(specs.Id, foreignSpecs.Name)
				).Append(" FOREIGN KEY (");
			AddForeignKeyFieldsFrom(specs, foreignSpecs);
			_builder.Append(") REFERENCES ");
			_builder.Append(tableToName);
			_builder.Append(" (");
			// The referenced columns are the target table's primary key columns in their key
			// order, so the key's Fields are paired by position with them and must match in count.
			AddForeignKeyFieldsTo(tableToSpecs);
			_builder.AppendLine(")");
		}
		
		private void AddIndexes(ITableSpecs specs) {
			foreach(var indexSpecs in specs.Indexes.Values) {
				CreateIndex(specs, indexSpecs);
			}
		}

		/// <summary>
		/// Always nonclustered, because the clustered slot is taken by the primary key. The emitted
		/// name is idx_&lt;tableId&gt;_&lt;name&gt;, the same name that DropIndex and RenameIndex
		/// rebuild.
		/// </summary>
		public void CreateIndex(ITableSpecs tableSpecs, IIndexSpecs indexSpecs) {
			_builder.Append("CREATE ");
			if(indexSpecs.Unique) {
				_builder.Append("UNIQUE ");
			}
			_builder.Append("NONCLUSTERED INDEX ");
			_builder.Append(IndexName(tableSpecs.Id, indexSpecs.Name));
			_builder.Append(" ON ");
			_builder.Append(tableSpecs.FullName);
			_builder.Append(" (");
			bool first = true;
			foreach(IIndexPositionSpecs itemSpecs in indexSpecs.Positions) {
				if(!first) {
					_builder.Append(",");
				}
				first = false;
				var fieldSpecs = tableSpecs.Fields[itemSpecs.FieldId];
				_builder.Append(fieldSpecs.Name);
				if(itemSpecs.Descending) {
					_builder.Append(" DESC");
				}
			}
			_builder.AppendLine(");");
			CreateIndex_Maps(tableSpecs, indexSpecs);
		}

		private void CreateIndex_Maps(ITableSpecs tableSpecs, IIndexSpecs indexSpecs) {
			_map.AddIndex(tableSpecs.Id, indexSpecs.Id, indexSpecs.Name, indexSpecs.Unique);
			for(int i = 0; i < indexSpecs.Positions.Count; i++) {
				IIndexPositionSpecs itemSpecs = indexSpecs.Positions[i];
				// Map positions are 1-based: Positions[0] is stored as position 1.
				int position = i + 1;
				_map.AddIndexPos(tableSpecs.Id, indexSpecs.Id, position, itemSpecs.FieldId,
					itemSpecs.Descending);
			}
		}

		private void AddForeignKeyFieldsTo(ITableSpecs tableToSpecs) {
			IPrimaryKeySpecs pkSpecs = tableToSpecs.PrimaryKey;
			bool first = true;
			foreach(IIndexPositionSpecs itemSpecs in pkSpecs.Positions) {
				int fId = itemSpecs.FieldId;
				var fieldSpecs = tableToSpecs.Fields[fId];
				string fieldName = fieldSpecs.Name;
				if(!first) {
					_builder.Append(",");
				}
				first = false;
				_builder.Append("        ");
				_builder.Append(fieldName);
				_builder.Append(" ");
			}
		}

		/// <summary>
		/// The primary key map is always written, while foreign-key map rows are written here only
		/// with includeFKs; otherwise CreateForeignKey writes them later.
		/// </summary>
		private void AddTableMaps(ITableSpecs specs, bool includeFKs) {
			_map.AddTable(specs.Id, specs.Name, specs.PackageId);
			foreach (int fId in specs.Fields.Keys) {
				var fieldSpecs = specs.Fields[fId];
				_map.AddField(specs.Id, fieldSpecs.Id, fieldSpecs.Name, fieldSpecs.DataType, 
					fieldSpecs.MaxLength, fieldSpecs.Decimals, fieldSpecs.AllowNulls, 
					fieldSpecs.AutoNumber, fieldSpecs.AutonumberStart);
			}
			if(includeFKs)	{
				foreach(IForeignKeySpecs fkSpecs in specs.ForeignKeys.Values) {
					AddForeignKeyMap(specs, fkSpecs);
				}
			}
			AddPrimaryKeyMap(specs.Id, specs.PrimaryKey);
		}

		/// <summary>
		/// Decimals other than zero give NUMERIC(maxLen, decimals), e.g. 12 and 2 give "NUMERIC
		/// (12, 2)". With zero decimals the width picks the integer type: 10 or more gives BIGINT,
		/// 5 to 9 gives INT, and 4 or less, including 0, gives SMALLINT.
		/// </summary>
		private static SqlDbType GetNumericType(int maxLen, int decimals, out string typeName) {
			string precision = maxLen.ToString(CultureInfo.InvariantCulture);
			string scale = decimals.ToString(CultureInfo.InvariantCulture);
			if(decimals != 0) {
				typeName = "NUMERIC (" + precision + ", " + scale + ")";
				return SqlDbType.Decimal;
			}
			if(maxLen > 9) {
				typeName = "BIGINT";
				return SqlDbType.BigInt;
			}
			else if(maxLen > 4) {
				typeName = "INT";
				return SqlDbType.Int;
			}
			else {
				typeName = "SMALLINT";
				return SqlDbType.SmallInt;
			}
		}

		/// <summary>
		/// Returns the SqlDbType and, through typeName, the DDL spelling. For strings and binaries
		/// a MaxLength of 0 or less becomes (max), e.g. VARCHAR (max); otherwise the length is
		/// written, e.g. VARCHAR (40).
		/// </summary>
		public static SqlDbType GetSQLServerType(IFieldSpecs fieldSpecs, out string typeName) {
			switch(fieldSpecs.DataType) {
			case DBDataTypes.DBTypeBool:
				typeName = "BIT";
				return SqlDbType.Bit;
			case DBDataTypes.DBTypeDate:
				typeName = "date";
				return SqlDbType.Date;
			case DBDataTypes.DBTypeInstant:
				typeName = "datetime2";
				return SqlDbType.DateTime2;
			case DBDataTypes.DBTypeNumeric:
				return GetNumericType(fieldSpecs.MaxLength, fieldSpecs.Decimals, 
					out typeName);
			case DBDataTypes.DBTypeString: {
				if(fieldSpecs.MaxLength > 0) {
					typeName = "VARCHAR (" + fieldSpecs.MaxLength.ToString(
						CultureInfo.InvariantCulture) + ")";
				}
				else {
					typeName = "VARCHAR (max)";
				}
				return SqlDbType.VarChar;
			}
			case DBDataTypes.DBTypeTime: 
				typeName = "time";
				return SqlDbType.Time;
			default:
				CheckExpectedValue(DBDataTypes.DBTypeBinary, fieldSpecs.DataType);
				if(fieldSpecs.MaxLength > 0) {
					typeName = "VARBINARY (" + fieldSpecs.MaxLength.ToString(
						CultureInfo.InvariantCulture) + ")";
				}
				else {
					typeName = "VARBINARY (max)";
				}
				return SqlDbType.VarBinary;
			}
		}

		/// <summary>
		/// With AutoNumber and createTable, an identity clause with step 1 is appended and the
		/// start is raised to at least 1, so a start of 0 gives "INT IDENTITY (1, 1)" for a 5-to-9
		/// digit numeric.
		/// </summary>
		private string FieldTypeName(IFieldSpecs specs, bool createTable) {
			SqlDbType type = GetSQLServerType(specs, out string typeName);
			if (specs.AutoNumber && createTable) {
				int startValue = specs.AutonumberStart;
				startValue = Math.Max(1, startValue);
				typeName = typeName + " IDENTITY (" + 
					startValue.ToString(CultureInfo.InvariantCulture) + ", 1)";
			}
			return typeName;
		}

		private void AddPrimaryKeyMap(long tableId, IPrimaryKeySpecs newSpecs) {
			for(int i = 0; i < newSpecs.Positions.Count; i++) {
				int position = i + 1;
				IIndexPositionSpecs itemSpecs = newSpecs.Positions[i];
				_map.AddPrimaryKeyPosition(tableId, position, itemSpecs.FieldId, 
					itemSpecs.Descending);
			}
		}

		/// <summary>
		/// Field ids are stored in list order with 1-based positions, matching the order used in
		/// the FOREIGN KEY column list.
		/// </summary>
		private void AddForeignKeyMap(ITableSpecs tableSpecs, IForeignKeySpecs fkSpecs) {
			_map.AddForeignKey(tableSpecs.Id, fkSpecs.Id, fkSpecs.Name, fkSpecs.TableTo);
			for(int i = 0; i < fkSpecs.Fields.Count; i++) {
				int position = i + 1;
				int fId = fkSpecs.Fields[i];
				_map.AddForeignKeyPosition(tableSpecs.Id, fkSpecs.Id, position, fId);
			}
		}

		public void DropTable(long tableId, string tableName) {
			_builder.Append("DROP TABLE ").Append(tableName).AppendLine("; ");
			_map.RemoveTable(tableId);
		}
		
		/// <summary>
		/// The second sp_rename argument is packageName + "." + newName, e.g. 'sales.Orders', while
		/// the map stores only newName.
		/// </summary>
		public void RenameTable(long tableId, string oldFullName, string newName, string packageName) {
			_builder.Append("EXEC sp_rename '").Append(oldFullName).Append("', '");
			_builder.Append(packageName).Append(".").Append(newName).AppendLine("'; ");
			_map.RenameTable(tableId, newName);
		}

		/// <summary>
		/// Only the map changes here; no SQL is appended.
		/// </summary>
		public void MoveTable(long tableId, long newPackageId) {
			_map.MoveTable(tableId, newPackageId);
		}

		/// <summary>
		/// An invalid code throws ArgumentException carrying the validator's message before
		/// anything is appended. The code text is inserted unquoted as the third
		/// fn_listextendedproperty argument, and the IF NOT EXISTS guard keeps a repeated call from
		/// adding the property twice.
		/// </summary>
		public void Lock(string dbName, string code, bool declareVar) {
			if(!StandardLocks.ValidLockCode(code, out string err)) {
				throw new ArgumentException(err);
			}
			DeclareLock(declareVar);
			_builder.Append("USE ").Append(dbName).AppendLine("; ");
			_builder.Append(@"IF NOT EXISTS(SELECT * FROM ::fn_listextendedproperty");
			_builder.Append(@"(N'Lock', N'CATALOG', ");
			_builder.Append(code).AppendLine(@", N'TABLE', default, N'INDEX', default))");
			_builder.AppendLine(@"    EXEC sp_addextendedproperty @name = @lockName;");
		}

		/// <summary>
		/// T-SQL allows a variable to be declared only once per batch, so pass declareVar true only
		/// for the first lock statement in a batch and false for later ones in the same batch.
		/// </summary>
		private void DeclareLock(bool declareVar) {
			if(declareVar) {
				_builder.AppendLine(@"DECLARE @lockName [sys].[sysname] = N'Lock';");
			}
		}

		public void ReleaseLock(string dbName, string code, bool declareVar) {
			DeclareLock(declareVar);
			_builder.Append("USE ").Append(dbName).AppendLine("; ");
			_builder.Append(@"IF EXISTS(SELECT * FROM ::fn_listextendedproperty");
			_builder.Append(@"(@lockName, N'CATALOG', ");
			_builder.Append(code);
			_builder.Append(@", N'TABLE', default, N'INDEX', default))");
			_builder.Append(@"    EXEC sp_dropextendedproperty @name = @lockName;");
		}

		/// <summary>
		/// SQL Server fills existing rows from the default when a NOT NULL column is added with
		/// one, which is why the default constraint is written inside the same ADD.
		/// </summary>
		public void CreateField(ITableSpecs tableSpecs, IFieldSpecs fieldSpecs) {
			_builder.Append("ALTER TABLE ").Append(tableSpecs.FullName).AppendLine(" ADD"); 
			_builder.Append("        ").Append(fieldSpecs.Name).Append(" ");
			AddFieldDefinition(fieldSpecs);
			AddFieldDefaultConstraint(tableSpecs.Id, fieldSpecs);
			_builder.AppendLine(";");
			_map.AddField(tableSpecs.Id, fieldSpecs.Id, fieldSpecs.Name, 
				fieldSpecs.DataType, fieldSpecs.MaxLength, fieldSpecs.Decimals, 
				fieldSpecs.AllowNulls, fieldSpecs.AutoNumber, fieldSpecs.AutonumberStart);
		}

		/// <summary>
		/// Example: table 7, index ByDate on sales.Orders gives "DROP INDEX
		/// sales.Orders.idx_7_ByDate;".
		/// </summary>
		public void DropIndex(long tableId, int indexId, string tableFullName, string indexName) {
			_builder.Append("DROP INDEX ").Append(tableFullName).Append(".");
			_builder.Append(IndexName(tableId, indexName)).AppendLine(";");
			_map.RemoveIndex(tableId, indexId);
		}

		/// <summary>
		/// Rebuilds fk_&lt;tableId&gt;_&lt;fkName&gt;, the name AddForeignKey gave the constraint.
		/// </summary>
		public void DropForeignKey(long tableId, int fkId, string tableFullName, string fkName) {
			_builder.Append("ALTER TABLE ").Append(tableFullName).AppendLine();
			_builder.Append("    DROP CONSTRAINT ").Append(ForeignKeyName(tableId, fkName));
			_builder.AppendLine(";");
			_map.RemoveForeignKey(tableId, fkId);
		}

		/// <summary>
		/// The default constraint is dropped first because SQL Server refuses to drop a column that
		/// still has a default bound to it, and the map is updated last.
		/// </summary>
		public void DropField(long tableId, int fieldId, string tableFullName, 
				string fieldName) {
			DropDefaultConstraint(tableId, tableFullName, fieldName);
			DropPhysicalField(tableFullName, fieldName);
			DropFieldMappings(tableId, fieldId);
		}

		private void DropPhysicalField(string tableFullName, string fieldName) {
			_builder.Append("ALTER TABLE ").Append(tableFullName).AppendLine();
			_builder.Append("    DROP COLUMN ").Append(fieldName);
			_builder.AppendLine(";");
		}

		private void DropFieldMappings(long tableId, int fieldId) {
			_map.RemoveField(tableId, fieldId);
		}

		private void DropDefaultConstraint(long tableId, string tableFullName, string fieldName) {
			string constraintName = this.FieldDefaultConstraintName(tableId, fieldName); 
			_builder.AppendLine("DECLARE");
			_builder.Append("@constraintName sysname = N'").Append(constraintName)
				.AppendLine("', @deleteDefaultConstraintCommand nvarchar(4000);");
			_builder.AppendLine(@"SET @deleteDefaultConstraintCommand = N'");
			_builder.Append("    ALTER TABLE ").Append(tableFullName);
			_builder.AppendLine(" DROP CONSTRAINT ' + @constraintName;");
			_builder.AppendLine(@"EXEC(@deleteDefaultConstraintCommand);");
		}

		/// <summary>
		/// Example: table 7, field Qty, numeric gives "ALTER TABLE sales.Orders ADD CONSTRAINT
		/// dc_7_Qty DEFAULT 0 FOR [Qty];".
		/// </summary>
		private void AddDefaultConstraint(
				long tableId, string tableFullName, IFieldSpecs fieldSpecs) { 
			var constraintName = this.FieldDefaultConstraintName(tableId, fieldSpecs.Name);
			_builder.Append("ALTER TABLE ").Append(tableFullName); 
			_builder.Append(" ADD CONSTRAINT "); 
			_builder.Append(constraintName);
			_builder.Append(" DEFAULT ");
			_builder.Append(DataTypeDefault(fieldSpecs.DataType));
			_builder.Append(" FOR [");
			_builder.Append(fieldSpecs.Name);
			_builder.AppendLine("];");
		}

		/// <summary>
		/// Both the old and new names get the idx_&lt;tableId&gt;_ prefix in SQL, while the map
		/// keeps the unprefixed newName.
		/// </summary>
		public void RenameIndex(long tableId, int indexId, 
				string tableFullName, string oldName, string newName) {
			_builder.Append("EXEC sp_rename N'").Append(tableFullName).Append(".");
			_builder.Append(IndexName(tableId, oldName)).Append("', N'");
			_builder.Append(IndexName(tableId, newName)).AppendLine("', N'INDEX';");
			_map.RenameIndex(tableId, indexId, newName);
		}

		/// <summary>
		/// The constraint is named without its table here, with object type OBJECT, and the map
		/// stores the unprefixed name.
		/// </summary>
		public void RenameForeignKey(long tableId, int fkId, string oldName, string newName) {
			_builder.Append("EXEC sp_rename N'").Append(ForeignKeyName(tableId, oldName))
				.Append("', N'");
			_builder.Append(ForeignKeyName(tableId, newName)).AppendLine("', N'OBJECT';");
			_map.RenameForeignKey(tableId, fkId, newName);
		}

		/// <summary>
		/// An empty objectName leaves out the third argument. Example: "EXEC sp_rename
		/// N'sales.Orders.Qty', N'Quantity', N'COLUMN';".
		/// </summary>
		private void SpRenameField(string tableName, string oldName, string newName, 
				string objectName) {
			_builder.Append("EXEC sp_rename N'").Append(tableName).Append(".");
			_builder.Append(oldName).Append("', N'").Append(newName).Append("'");
			if(objectName != "") {
				_builder.Append(", N'").Append(objectName).Append("'");
			}
			_builder.AppendLine(";");
		}

		/// <summary>
		/// Drop and create use the same pk_&lt;tableId&gt; name, so DropPrimaryKey must run before
		/// CreatePrimaryKey replaces a key.
		/// </summary>
		public void DropPrimaryKey(ITableSpecs tableSpecs) {
			_builder.Append("ALTER TABLE ").Append(tableSpecs.FullName).Append(" DROP CONSTRAINT ");
			_builder.Append(PrimaryKeyName(tableSpecs.Id));
			_builder.AppendLine(";");
			_map.ClearPrimaryKey(tableSpecs.Id);
		}

		/// <summary>
		/// The map is written after the SQL; DropPrimaryKey clears the old map positions first.
		/// </summary>
		public void CreatePrimaryKey(ITableSpecs tableSpecs, IPrimaryKeySpecs newSpecs) {
			_builder.Append("ALTER TABLE ").Append(tableSpecs.FullName).AppendLine(" ADD CONSTRAINT");
			_builder.Append("    ");
			AddPrimaryKey(tableSpecs, newSpecs);
			_builder.AppendLine(";");
			AddPrimaryKeyMap(tableSpecs.Id, newSpecs);
		}

		/// <summary>
		/// This and the other Read methods below only forward to _map.
		/// </summary>
		public void ReadPackageMap() {
			_map.ReadPackageMap();
		}

		public void ReadTableMap() {
			_map.ReadTableMap();
		}

		public void ReadFieldMap(long tableId) {
			_map.ReadFieldMap(tableId);
		}

		/// <summary>
		/// The rename runs first so the ALTER COLUMN and default-constraint statements that follow
		/// refer to the column by fieldSpecs.Name.
		/// </summary>
		public void ModifyField(long tableId, string tableFullName, IFieldSpecs fieldSpecs,
				IFieldSpecs oldSpecs) {
			RenameFieldIfNeeded(tableFullName, fieldSpecs, oldSpecs);
			ChangeFieldTypeIfNeeded(tableFullName, fieldSpecs, oldSpecs);
			ChangeDefaultConstraintIfNeeded(tableId, tableFullName, fieldSpecs, oldSpecs);
			_map.UpdateField(tableId, fieldSpecs);
		}

		private void RenameFieldIfNeeded(string tableFullName, IFieldSpecs fieldSpecs,
				IFieldSpecs oldSpecs) {
			if(fieldSpecs.Name != oldSpecs.Name) {
				SpRenameField(tableFullName, oldSpecs.Name, fieldSpecs.Name, "COLUMN");
			}
		}

		private void ChangeFieldTypeIfNeeded(string tableFullName, IFieldSpecs fieldSpecs,
				IFieldSpecs oldSpecs) {
			if(FieldDefinitionChanges(fieldSpecs, oldSpecs)) { 
				_builder.Append("ALTER TABLE ").Append(tableFullName).Append(" "); 
				_builder.Append(" ALTER COLUMN ");
				_builder.Append(fieldSpecs.Name);
				_builder.Append(" ");
				AddFieldDefinition(fieldSpecs);
				_builder.AppendLine(";");
			}
		}

		/// <summary>
		/// True when IsSameType reports a different type or nullability flips; the ALTER COLUMN
		/// then restates the whole definition, including NOT NULL.
		/// </summary>
		private static bool FieldDefinitionChanges(IFieldSpecs fieldSpecs, 
				IFieldSpecs oldSpecs) {
			return !fieldSpecs.IsSameType(oldSpecs) || 
				oldSpecs.AllowNulls != fieldSpecs.AllowNulls;
		}

		/// <summary>
		/// Only a nullability change acts: nullable now and NOT NULL before drops the default, the
		/// reverse adds one, and unchanged nullability appends nothing.
		/// </summary>
		private void ChangeDefaultConstraintIfNeeded(long tableId, string tableFullName, 
				IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs) {
			if(fieldSpecs.AllowNulls && !oldSpecs.AllowNulls) {
				DropDefaultConstraint(tableId, tableFullName, fieldSpecs.Name);
			}
			else if(!fieldSpecs.AllowNulls && oldSpecs.AllowNulls) {
				AddDefaultConstraint(tableId, tableFullName, fieldSpecs);
			}
		}

		public void ReadPrimaryKeyMap(long tableId) {
			_map.ReadPrimaryKey(tableId);
		}
			
		public void ReadForeignKeyMap(long tableId) {
			_map.ReadForeignKeys(tableId);
		}

		public void ReadForeignKeyPosMap(long tableId) {
			_map.ReadForeignKeyPositions(tableId);
		}

		public void ReadIndexMap(long tableId) {
			_map.ReadIndexes(tableId);
		}

		public void ReadIndexPosMap(long tableId) {
			_map.ReadIndexPositions(tableId);
		}

		/// <summary>
		/// These four builders are the single source of object names, so creation, drops and
		/// renames agree, e.g. table 42 and name Owner give fk_42_Owner.
		/// </summary>
		private string PrimaryKeyName(long tableId) {
			return "pk_" + IdToString(tableId);
		}
		
		private string ForeignKeyName(long tableId, string fkName) {
			return "fk_" + IdToString(tableId) + "_" + fkName;
		}

		private string IndexName(long tableId, string name) {
			return "idx_" +IdToString(tableId) + "_" + name;
		}

		private string FieldDefaultConstraintName(long tableId, string fieldName) {
			return "dc_" + IdToString(tableId) + "_" + fieldName;
		}

		/// <summary>
		/// Invariant culture makes the id render the same whatever culture the process runs under.
		/// </summary>
		private string IdToString(long id) {
			return id.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The package methods only update the map and append no SQL of their own.
		/// </summary>
		public void CreatePackageRecord(long packageId, string packageName) {
			_map.AddPackage(packageId, packageName);
		}

		public void RenamePackageRecord(long packageId, string newName) {
			_map.RenamePackageRecord(packageId, newName);
		}

		public void DropPackageRecord(long packageId) {
			_map.RemovePackage(packageId);
		}

		/// <summary>
		/// Produces a one-row result whose single column is named T.
		/// </summary>
		public void GetCurrentTimeStamp() {
			_builder.AppendLine(@"SELECT CURRENT_TIMESTAMP T");
		}

		/// <summary>
		/// These methods only forward to _map.
		/// </summary>
		public void CopyBinaries() {
			_map.CopyBinaries();
		}

		public void DeleteBinaries() {
			_map.DeleteBinaries();
		}

		public void ReadBinaries() {
			_map.ReadBinaries();
		}

		public void FindPackage() {
			_map.FindPackage();
		}

		public void ReadAllCompiled() {
			_map.ReadAllCompiled();
		}

		public void FindObject() {
			_map.FindObject();
		}

		/// <summary>
		/// COL_LENGTH returns NULL when the column is absent, which selects the first branch. The
		/// two branches return different shapes, three columns or four with minorId, so readers
		/// must accept both.
		/// </summary>
		internal void GetLockDetails() {
			_builder.AppendLine(@"IF COL_LENGTH('sys.extended_properties', 'minor_id') IS NULL");
			_builder.AppendLine(@"    SELECT ");
			_builder.AppendLine(@"        CAST(ID AS BIGINT) AS DatabaseId,");
			_builder.AppendLine(@"        [Name],");
			_builder.AppendLine(@"        [Value]");
			_builder.AppendLine(@"    FROM ::fn_listextendedproperty(");
			_builder.AppendLine(@"            N'Lock',");
			_builder.AppendLine(@"            N'CATALOG',");
			_builder.AppendLine(@"            DEFAULT,");
			_builder.AppendLine(@"            N'TABLE',");
			_builder.AppendLine(@"            DEFAULT,");
			_builder.AppendLine(@"            N'INDEX',");
			_builder.AppendLine(@"            DEFAULT)");
			_builder.AppendLine(@"ELSE");
			_builder.AppendLine(@"    SELECT ");
			_builder.AppendLine(@"        CAST(ID AS BIGINT) AS DatabaseId,");
			_builder.AppendLine(@"        [Name],");
			_builder.AppendLine(@"        [Value],");
			_builder.AppendLine(@"        minor_id AS minorId");
			_builder.AppendLine(@"    FROM ::fn_listextendedproperty(");
			_builder.AppendLine(@"            N'Lock',");
			_builder.AppendLine(@"            N'CATALOG',");
			_builder.AppendLine(@"            DEFAULT,");
			_builder.AppendLine(@"            N'TABLE',");
			_builder.AppendLine(@"            DEFAULT,");
			_builder.AppendLine(@"            N'INDEX',");
			_builder.AppendLine(@"            DEFAULT)");
		}

		/// <summary>
		/// The connection string goes into the same buffer as SQL, so Clear before this call to get
		/// it on its own from ToString.
		/// </summary>
		public void GetConnectionString(string server, bool integrated, string user, string pwd, 
				string dbName) {
			_builder.Append(@"Server=");
			_builder.Append(server);
			_builder.Append(";");
			_builder.Append(@"Connection Timeout=");
			// Connection Timeout=0 (wait without limit) comes before Trusted_Connection, or before
			// the user and password for SQL logins. The values are appended as given, so a value
			// holding ';' changes the connection string.
			if (integrated) {
				_builder.Append(@"0;Trusted_Connection=True;");
			}
			else {
				_builder.Append(@"0;User Id=");
				_builder.Append(user);
				_builder.Append(@";Password=");
				_builder.Append(pwd);
				_builder.Append(";");
			}
			_builder.Append(@"Database=");
			_builder.Append(dbName);
			_builder.Append(";");
		}
	}
}
