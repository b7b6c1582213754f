using System;
using System.IO;
using System.Globalization;
using System.Text;

using FirebirdSql.Data.FirebirdClient;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.Firebird
{
	/// <summary>
	/// Collects SQL text in one buffer. The TableMap is built on the same StringBuilder, so map
	/// statements land in the script in call order, mixed in with the DDL. Clear therefore discards
	/// pending map statements too.
	/// </summary>
	sealed class CodeBuilder
	{
		public const string FileExtension = @".fdb", 
							FolderApp = "Velvizo Software", FolderFirebird = "Firebird",
							DefaultCollation = "default";
		public const int DefaultTimeout = 500;

		private readonly StringBuilder _builder;
		private readonly TableMap _map;
		
		public override string ToString()
		{
			return _builder.ToString();
		}
		
		public void Clear()
		{
			_builder.Clear();
		}

		public CodeBuilder()
		{
			_builder =  new StringBuilder();
			_map = new TableMap(_builder);
		}

		public void FormatBlankDatabase()
		{
			// Map rows are keyed by (RS$KIND, RS$ID), so one id may repeat across kinds. The check
			// ties each kind to ranges: kind 1 has pos 0 and parent -1 or at least 3000. Kind 2
			// has pos 0 and a parent from 1000 to 1999. Kinds 3 and 4 have pos from 0 to 1999 and
			// a parent of at least 2000.
			_builder.AppendLine("create table RS$MAP (RS$KIND integer not null, RS$ID integer not null, RS$POS integer not null, RS$PARENT integer not null, RS$NAME varchar(31), RS$FIELD_TYPE integer, RS$FIELD_LEN integer, RS$FIELD_DEC integer, RS$FIELD_PK boolean, RS$FIELD_NULL boolean, RS$FIELD_AUTO boolean, RS$FIELD_START integer, RS$FLAGS integer, constraint RS$MAP_PK primary key(RS$KIND,RS$ID),constraint RS$MAP_CK1 check (  (RS$KIND = 1 and RS$POS = 0 and (RS$PARENT = -1 OR RS$PARENT >= 3000)) or (RS$KIND = 2 and RS$POS = 0 and RS$PARENT >= 1000 and RS$PARENT < 2000) or (RS$KIND = 3 and RS$POS >= 0 and RS$POS < 2000 and RS$PARENT >= 2000) or (RS$KIND = 4 and RS$POS >= 0 and RS$POS < 2000 and RS$PARENT >= 2000) ))");
            // Map statements follow the create table so they run against an existing RS$MAP.
            _map.CreateMaps();
		}

		/// <summary>
		/// tableId must be a key of dbSpecs.Tables. Inside the create table, columns come first,
		/// then the primary key, then the foreign keys. Map rows follow, and indexes come last
		/// because create index needs the table to exist.
		/// </summary>
		public void CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs)
		{
			ITableSpecs specs = dbSpecs.Tables[tableId];
			
			_builder.Append("create table ");
			_builder.Append(FireTable.Firename(specs));
			_builder.AppendLine(" (");

			// Every table gets RS$ID ahead of the user fields.
			_builder.AppendLine(@"RS$ID integer not null, ");
			CreateTableFieldsSql(specs);
			CreateTablePrimaryKey(specs);
			if (includeFKs)
			{
				AddForeignKeys(dbSpecs, specs);
			}
			_builder.AppendLine(");");
            AddTableMaps(specs, includeFKs);
            AddIndexes(specs);
		}

		private void CreateTableFieldsSql(ITableSpecs table)
		{
			foreach (int key in table.Fields.Keys)
			{
				IFieldSpecs fieldSpecs = table.Fields[key];
				_builder.Append(@"""");
				_builder.Append(fieldSpecs.Name);
				_builder.Append(@""" ");
				
				AddFieldDefinition(table.Id, fieldSpecs, "");
				_builder.AppendLine(", ");
			}
		}

		private void AddFieldDefinition(long tableId, IFieldSpecs fieldSpecs, string constraintPrefix)
		{
			string typeName = FieldTypeName(fieldSpecs);
			_builder.Append(typeName);
			
			// An autonumber field skips the not-null branch, so it never gets the CONS$NOT_NULL
			// check.
			if (fieldSpecs.AutoNumber)
			{
				_builder.Append(@" default 0");
				if (fieldSpecs.AutonumberStart > 0)
				{
					_builder.Append(@" not null");
					// The value written is one below the requested start; a start of 100 writes
					// 99.
					int startPoint = fieldSpecs.AutonumberStart - 1;
					_builder.Append(startPoint.ToString(CultureInfo.InvariantCulture));
					_builder.Append(@")");
				}
			}
			else if (!fieldSpecs.AllowNulls)
			{
				_builder.Append(" default ");
				_builder.Append(DataTypeDefault(fieldSpecs.DataType));
				_builder.AppendLine(", ");
				
				_builder.Append(constraintPrefix);
				AddFieldNotNullConstraint(tableId, fieldSpecs);
			}
		}

		private void AddFieldNotNullConstraint(long tableId, IFieldSpecs fieldSpecs)
		{
			string constraintName = GetNameConstraintNotNull(tableId, fieldSpecs.Id);
			string constraint = string.Format(CultureInfo.InvariantCulture,
				" constraint {0} check ({1} is not null)", constraintName, fieldSpecs.Name);
			_builder.Append(constraint);
		}
		
		/// <summary>
		/// Example: table 12, field 3 gives CONS$NOT_NULL_K12_F3. Adding and dropping both build
		/// the name here, so they must stay in step.
		/// </summary>
		private string GetNameConstraintNotNull(long tableId, int fieldId)
		{
			return "CONS$NOT_NULL_K" +
					tableId.ToString(CultureInfo.InvariantCulture) + 
					"_F" + fieldId.ToString(CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Gives the literal used as the column default for not-null fields. Only Undefined is
        /// expected to reach the default branch, which is checked before '' is returned.
        /// </summary>
        public static string DataTypeDefault(DBDataTypes type)
		{
			switch (type)
			{
				case DBDataTypes.Bit:
					return "false";
				case DBDataTypes.Number:
					return "0";
				case DBDataTypes.Date:
				case DBDataTypes.DateTime:
					return @"'2000-01-01'";
				case DBDataTypes.Text:
					return @"''";
				case DBDataTypes.Time:
					return @"''";
				default:
					Cell.CheckExpectedValue(DBDataTypes.Undefined, type);
					return @"''";
			}
		}
		
		private void CreateTablePrimaryKey(ITableSpecs specs)
		{
			// The comma separates the last column from the primary key constraint.
			_builder.Append(","); // foreign keys are appended foolowing this pk definition
			AddPrimaryKey(specs, specs.PrimaryKey);
		}

		private void AddPrimaryKey(ITableSpecs tableSpecs, IPrimaryKeySpecs pkSpecs)
		{
            bool first = true;
			_builder.Append("constraint "); 
			_builder.Append(PrimaryKeyName(tableSpecs.Id)); 
			_builder.Append(" primary key ("); 

			// Columns are written in Positions order, and each FieldId must name a field of this
			// table.
			for (int index = 0; index < pkSpecs.Positions.Count; index++)
			{
				IIndexPositionSpecs fieldPos = pkSpecs.Positions[index];
				IFieldSpecs fieldSpecs = tableSpecs.Fields[fieldPos.FieldId];
				
				if (!first)
				{
					_builder.Append(", ");
				}
				first = false;
				
				_builder.Append(@"""");
				_builder.Append(fieldSpecs.Name);
				_builder.Append(@"""");
			}
			
			_builder.Append(")");
		}
		
		private void AddForeignKeyFieldsFrom(ITableSpecs tableSpecs, IForeignKeySpecs specs)
		{
			bool first = true;
			foreach (int fieldId in specs.Fields)
			{
				if (!first)
				{
					_builder.Append(", ");
				}
				first = false;
				
				IFieldSpecs field = tableSpecs.Fields[fieldId];
				_builder.Append(@"""");
				_builder.Append(field.Name);
				_builder.Append(@"""");
			}
		}

        private void AddForeignKeys(IDatabaseSpecs dbSpecs, ITableSpecs specs)
        {
            foreach(IForeignKeySpecs fkSpecs in specs.ForeignKeys.Values)
			{
				ITableSpecs tableTo = dbSpecs.Tables[fkSpecs.TableTo];
                CreateTableForeignKey(specs, fkSpecs, tableTo);
			}
        }

        private void CreateTableForeignKey(ITableSpecs specs, 
                                      IForeignKeySpecs foreignSpecs, ITableSpecs tableToSpecs)
        {
            _builder.AppendLine(",");
            // foreign keys follow primary key so we can simply add constraint to table builder
            _builder.Append(",");
            AddForeignKey(specs, foreignSpecs, tableToSpecs);
        }
        
        public void CreateForeignKey(ITableSpecs tableSpecs, IForeignKeySpecs fkSpecs, 
                                     ITableSpecs foreignTableSpecs)
        {
            _builder.Append("alter table ");
            _builder.Append(FireTable.Firename(tableSpecs));
            _builder.AppendLine(@"""");

            _builder.Append("add "); 
            AddForeignKey(tableSpecs, fkSpecs, foreignTableSpecs);
            _builder.AppendLine(";");
            
            AddForeignKeyMap(tableSpecs, fkSpecs);
        }
        
        
		private void AddForeignKey(ITableSpecs specs, IForeignKeySpecs foreignSpecs, 
		                           ITableSpecs tableToSpecs)
        {
            // The target table's primary key supplies the referenced columns, so the foreign key's
            // Fields must match that key in count and order.
            string tableToName = FireTable.Firename(tableToSpecs);
            _builder.Append("constraint ");
            _builder.Append(ForeignKeyName(specs.Id, foreignSpecs.Id)); 
            _builder.Append(" foreign key ("); 
			
			AddForeignKeyFieldsFrom(specs, foreignSpecs);
			
			_builder.Append(") references "); 
			_builder.Append(tableToName); 
			_builder.Append("("); 
			
			AddForeignKeyFieldsTo(tableToSpecs);

			_builder.AppendLine(")");
        }
        
        
		private void AddIndexes(ITableSpecs specs)
		{
			foreach(IIndexSpecs indexSpecs in specs.Indexes.Values)
			{
				CreateIndex(specs, indexSpecs);
			}
		}
		
		public void CreateIndex(ITableSpecs tableSpecs, IIndexSpecs indexSpecs)
		{
			_builder.Append("create "); 
			
			if (indexSpecs.Unique)
			{
				_builder.Append(@"unique "); 
			}
			
			// The whole index takes its direction from the first position only, and Positions must
			// not be empty.
			if (indexSpecs.Positions[0].Descending)
			{
				_builder.Append(@"descending "); 
			}
			
			_builder.Append(@"index ");
			_builder.Append(IndexName(tableSpecs.Id, indexSpecs.Id)); 
			_builder.Append(@" on "); 
			_builder.Append(FireTable.Firename(tableSpecs));
			_builder.Append("("); 
			
			bool first = true;
			foreach (IIndexPositionSpecs posSpecs in indexSpecs.Positions)
			{
				first = AddIndexPosition(tableSpecs, first, posSpecs);
			}
			
			_builder.AppendLine(");"); 
			
			CreateIndex_Maps(tableSpecs, indexSpecs);
		}
		
		private bool AddIndexPosition(ITableSpecs tableSpecs, bool first, IIndexPositionSpecs posSpecs)
		{
            if (!first)
			{
                _builder.Append(", ");
			}
			first = false;
			
			IFieldSpecs field = tableSpecs.Fields[posSpecs.FieldId];
			_builder.Append(@"""");
			_builder.Append(field.Name);
			_builder.Append(@"""");
			return first;
		}
		
		private void CreateIndex_Maps(ITableSpecs tableSpecs, IIndexSpecs indexSpecs)
		{
			_map.AddIndex(tableSpecs.Id, indexSpecs.Id, 
										indexSpecs.Name, indexSpecs.Unique);
			// Map positions are 1-based, so the first column is stored as pos 1.
			for (int index = 0; index < indexSpecs.Positions.Count; index++)
			{
				IIndexPositionSpecs posSpecs = indexSpecs.Positions[index];
				int pos = index + 1;
				_map.AddIndexPos(tableSpecs.Id, indexSpecs.Id, pos, 
									posSpecs.FieldId, posSpecs.Descending);
			}
			
		}

		/// <summary>
		/// Columns are written in the target's primary key order, matching the order
		/// AddForeignKeyFieldsFrom writes the source fields.
		/// </summary>
		private void AddForeignKeyFieldsTo(ITableSpecs tableToSpecs)
		{
			IPrimaryKeySpecs pk = tableToSpecs.PrimaryKey;
			bool first = true;
			foreach (IIndexPositionSpecs posSpecs in pk.Positions)
			{
				int fieldId = posSpecs.FieldId;
				string fieldName = tableToSpecs.Fields[fieldId].Name;
				if (!first)
				{
					_builder.Append(", ");
				}
				first = false;
				_builder.Append(@"""");
				_builder.Append(fieldName);
				_builder.Append(@"""");
			}
		}

        private void AddTableMaps(ITableSpecs specs, bool includeFKs)
		{
			_map.AddTable(specs.Id, specs.Name, specs.PackageId);
			foreach (int key in specs.Fields.Keys)
			{
				IFieldSpecs fieldSpecs = specs.Fields[key];
				_map.AddField(specs.Id, fieldSpecs.Id, fieldSpecs.Name, fieldSpecs.DataType, 
					fieldSpecs.MaxLength, fieldSpecs.Decimals,
					fieldSpecs.AllowNulls, fieldSpecs.AutoNumber, fieldSpecs.AutonumberStart);
			}
			
			// Foreign key map rows are written only when the constraints were emitted, so the map
			// matches the schema.
			if (includeFKs)
			{
				foreach(IForeignKeySpecs fkSpecs in specs.ForeignKeys.Values)
				{
					AddForeignKeyMap(specs, fkSpecs);
				}
			}
			
			// Primary key positions are written after the fields they refer to.
			AddPrimaryKeyMap(specs.Id, specs.PrimaryKey);
		}

		  /// <summary>
		  /// Numbers with decimals become decimal(len, dec); for example, 12 and 2 give decimal(12,
		  /// 2). With no decimals, a length of 10 or more gives bigint, 5 to 9 gives integer and 4
		  /// or less gives smallint. For example, 7 gives integer.
		  /// </summary>
		  static FbDbType GetNumericType(int maxLen, int decimals, out string typeName)
		{
			string sLen = maxLen.ToString(CultureInfo.InvariantCulture);
			string sDeci = decimals.ToString(CultureInfo.InvariantCulture);
			
			if (decimals != 0)
			{
				typeName = "decimal(" + sLen + ", " + sDeci + ")";
				return FbDbType.Numeric;
			}
			if (maxLen > 9)
			{
				typeName = "bigint";
				return FbDbType.BigInt;
			}
			if (maxLen > 4)
			{
				typeName = "integer";
				return FbDbType.Integer;
			}
			typeName = "smallint";
			return FbDbType.SmallInt;
		}
		  
		  /// <summary>
		  /// Returns the provider type and, through typeName, the SQL type text used in DDL. Only
		  /// Undefined is expected in the default branch, which maps to blob.
		  /// </summary>
		  public static FbDbType GetDbType(IFieldSpecs fieldSpecs, out string typeName)
		  {
		  	switch (fieldSpecs.DataType)
		  	{
		  		case DBDataTypes.Bit:
		  			typeName = "boolean";
		  			return FbDbType.Boolean;
		  		case DBDataTypes.Date:
		  			typeName = "date";
		  			return FbDbType.Date;
		  		case DBDataTypes.DateTime:
		  			typeName = "timestamp";
		  			return FbDbType.TimeStamp;
		  		case DBDataTypes.Number:
		  			return GetNumericType(fieldSpecs.MaxLength, fieldSpecs.Decimals, out typeName);
		  		case DBDataTypes.Text:
		  			return GetDbTypeString(fieldSpecs, out typeName);
				case DBDataTypes.Time: 
					typeName = "time";
					return FbDbType.Time;
		  		default:
                    Cell.CheckExpectedValue(DBDataTypes.Undefined, fieldSpecs.DataType);
		  			typeName = "blob";
		  			return FbDbType.Binary;
		  	}
		  }

        private static FbDbType GetDbTypeString(IFieldSpecs fieldSpecs, out string typeName)
        {
			// A MaxLength of zero or below falls back to varchar(255).
			if (fieldSpecs.MaxLength > 0)
			{
				typeName = "varchar(" + fieldSpecs.MaxLength.ToString(CultureInfo.InvariantCulture) +
					") character set utf8";
			}
			else
			{
				typeName = "varchar(255) character set utf8";
			}
            return FbDbType.VarChar;
        }

		private string FieldTypeName(IFieldSpecs specs)
		{
			string typeName;
			GetDbType(specs, out typeName);
			return typeName;
		}

        /// <summary>
        /// Positions are stored 1-based in the map, in primary key order.
        /// </summary>
        private void AddPrimaryKeyMap(long tableId, IPrimaryKeySpecs newSpecs)
		{
			for (int index = 0; index < newSpecs.Positions.Count; index++)
			{
				int pos = index + 1;
				IIndexPositionSpecs fieldPos = newSpecs.Positions[index];
				_map.AddPrimaryKeyPosition(tableId, pos, 
					fieldPos.FieldId, fieldPos.Descending);
			}
		}

		private void AddForeignKeyMap(ITableSpecs tableSpecs, 
			IForeignKeySpecs fkSpecs)
		{
			_map.AddForeignKey(tableSpecs.Id, fkSpecs.Id, fkSpecs.Name, fkSpecs.TableTo);
			for (int index = 0; index < fkSpecs.Fields.Count; index++)
			{
				int pos = index + 1;
				int fldId = fkSpecs.Fields[index];
				_map.AddForeignKeyPosition(tableSpecs.Id, fkSpecs.Id,
					pos, fldId);
			}
		}
		
		/// <summary>
		/// The table is dropped before its map rows are removed, so the map still describes it
		/// while the statement runs.
		/// </summary>
		public void DropTable(long tableId)
		{
            _builder.Append("drop table ");
            _builder.Append(FireTable.Firename(tableId));
			_builder.AppendLine(";");
            _map.RemoveTable(tableId);
		}

		/// <summary>
		/// Only the map record changes; no SQL statement is emitted.
		/// </summary>
		public void RenameTable(long tableId, string newName)
		{
            _map.RenameTable(tableId, newName);
		}

		public void MoveTable(long tableId, long newPackageId)
		{
			_map.MoveTable(tableId, newPackageId);
		}

		public void CreateField(ITableSpecs tableSpecs, IFieldSpecs fieldSpecs)
		{
		 	_builder.Append("alter table ");
            _builder.Append(FireTable.Firename(tableSpecs));
		   	_builder.AppendLine(@""""); 
		   	
		   	_builder.Append("add "); 
		   	_builder.Append(fieldSpecs.Name);
			_builder.Append(@" ");
		   	AddFieldDefinition(tableSpecs.Id,  fieldSpecs, "add ");
			_builder.AppendLine(";"); 
			
			_map.AddField(tableSpecs.Id, fieldSpecs.Id, fieldSpecs.Name, 
				fieldSpecs.DataType, fieldSpecs.MaxLength, fieldSpecs.Decimals, 
				fieldSpecs.AllowNulls, fieldSpecs.AutoNumber, fieldSpecs.AutonumberStart);
		}

		public void DropIndex(long tableId, int indexId)
		{
			_builder.Append(@"drop index ");
		    _builder.Append(IndexName(tableId, indexId)); 
			_builder.AppendLine(";");
			_map.RemoveIndex(tableId, indexId);
		}

		/// <summary>
		/// The execute block checks RDB$RELATION_CONSTRAINTS first, so the script does not fail
		/// when the foreign key is already gone. The map entry is removed either way.
		/// </summary>
		public void DropForeignKey(long tableId, int fkId, string tableFullName)
		{
			string fkName = ForeignKeyName(tableId, fkId);
			_builder.AppendLine("execute block");
			_builder.AppendLine("as");
			_builder.AppendLine("begin");
			_builder.AppendLine("if (exists (select 0");
			_builder.AppendLine("from RDB$RELATION_CONSTRAINTS");
			_builder.Append("where RDB$CONSTRAINT_TYPE = 'FOREIGN KEY' and RDB$CONSTRAINT_NAME = '");
			_builder.Append(fkName);
			_builder.AppendLine("'))");
			_builder.AppendLine("then begin");
			_builder.Append("execute statement '");
			_builder.Append("alter table ");
			_builder.Append(tableFullName);
			_builder.Append(@" drop constraint ");
			_builder.Append(fkName);
			_builder.Append(@"""");
			_builder.AppendLine("';");
			_builder.AppendLine("end");
			_builder.AppendLine("end");
			_builder.AppendLine(";");
			
			_map.RemoveForeignKey(tableId, fkId);
		}

		public void DropField(long tableId, int fieldId, 
		                      string tableFullName, string fieldName)
		{
			DropPhysicalField(tableFullName, fieldName);
            DropFieldMappings(tableId, fieldId);
		}

		private void DropPhysicalField(string tableFullName, string fieldName)
		{
			_builder.Append(@"alter table ");
			_builder.Append(tableFullName);
			_builder.AppendLine(@"""");
			_builder.Append(@"drop ");
			_builder.Append(fieldName);
			_builder.AppendLine(";");
		}

        private void DropFieldMappings(long tableId, int fieldId)
        {
            _map.RemoveField(tableId, fieldId);
        }

		public void RenameIndex(long tableId, int indexId, string newName)
		{
			_map.RenameIndex(tableId, indexId, newName);
		}

        public void RenameForeignKey(long tableId, string newName)
		{
			_map.RenameForeignKey(tableId, newName);
		}

        public void ModifyField(long tableId, string tableFullName,
                                 IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs)
		{
			// The rename runs first, so the type and null statements that follow use the new
			// column name. The map row is updated last, once all changes are written.
			RenameFieldIfNeeded(tableId, tableFullName, fieldSpecs, oldSpecs);
			ChangeFieldTypeIfNeeded(tableId, tableFullName, fieldSpecs, oldSpecs);
			ChangeAllowNullsIfNeeded(tableId, tableFullName, fieldSpecs, oldSpecs);
			_map.UpdateField(tableId, fieldSpecs);
		}

		private void RenameFieldIfNeeded(long tableId, string tableFullName, 
		                       IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs)
		{
			if (fieldSpecs.Name != oldSpecs.Name)
			{
				RenameField(tableId, fieldSpecs.Id, tableFullName, 
					oldSpecs.Name, fieldSpecs.Name);
			}
		}

		private void RenameField(long tableId, int fieldId, 
		                         string tableFullName, string oldName, string newName)
		{
			_builder.AppendLine(string.Format(CultureInfo.InvariantCulture,
				@"alter table {0} alter column {1} to {2};", 
			                      tableFullName, oldName, newName));
			_map.RenameField(tableId, fieldId, newName);
		}

        private void ChangeFieldTypeIfNeeded(long tableId, string tableFullName, 
		                       IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs)
		{
			if (!fieldSpecs.IsSameType(oldSpecs))
			{
				ChangeFieldType(tableId, tableFullName, fieldSpecs);
			}
		}

		private void ChangeAllowNullsIfNeeded(long tableId, string tableFullName, 
		                       				  IFieldSpecs fieldSpecs, IFieldSpecs oldSpecs)
		{
			// Only a change in AllowNulls touches constraints; if it is unchanged, nothing is
			// emitted. When nulls become allowed, the default is dropped with the check. When
			// nulls are barred, the default is set before the check is added.
			if (fieldSpecs.AllowNulls && !oldSpecs.AllowNulls)
			{
				DropDefaultConstraint(tableFullName, fieldSpecs.Name);
				DropNotNullConstraint(tableId, tableFullName, fieldSpecs);
				
				return;
			}
			
			if (!fieldSpecs.AllowNulls && oldSpecs.AllowNulls)
			{
				AddDefaultConstraint(tableFullName, fieldSpecs);
				AddNotNullConstraint(tableId, tableFullName, fieldSpecs);
			}
		}

		private void DropDefaultConstraint(string tableFullName, string name)
		{
			string statement = string.Format(CultureInfo.InvariantCulture,
			                                 @"alter table {0} alter {1} drop default;", 
			                                 tableFullName, name);
			_builder.AppendLine(statement);
		}

		private void AddDefaultConstraint(string tableFullName, IFieldSpecs fieldSpecs)
		{
			string statement = string.Format(CultureInfo.InvariantCulture,
			                                 @"alter table {0} alter {1} set default {2};", 
			                                 tableFullName, fieldSpecs.Name,
			                                 DataTypeDefault(fieldSpecs.DataType));
			_builder.AppendLine(statement);
		}

		private void AddNotNullConstraint(long tableId, string tableFullName, IFieldSpecs fieldSpecs)
		{
			string constraintName = GetNameConstraintNotNull(tableId, fieldSpecs.Id);
			string statement = string.Format(CultureInfo.InvariantCulture,
			                                 @"alter table {0} add constraint {1} check ({2} is not null);", 
			                                 tableFullName, constraintName,
			                                 fieldSpecs.Name);
			_builder.AppendLine(statement);
		}

		private void DropNotNullConstraint(long tableId, string tableFullName, IFieldSpecs fieldSpecs)
		{
			string constraintName = GetNameConstraintNotNull(tableId, fieldSpecs.Id);
			string statement = string.Format(CultureInfo.InvariantCulture,
			                                 @"alter table {0} drop constraint {1};", 
			                                 tableFullName, constraintName);
			_builder.AppendLine(statement);
		}
		
		/// <summary>
		/// The PK$ name built here must match PrimaryKeyName, or the drop misses the constraint.
		/// </summary>
		public void DropPrimaryKey(ITableSpecs tableSpecs)
		{
			_builder.Append(@"alter table ");
			_builder.Append(FireTable.Firename(tableSpecs));
			_builder.AppendLine(@"""");
			_builder.Append(@"drop constraint ");
			_builder.Append(@"PK$");
			_builder.Append(tableSpecs.Id.ToString(CultureInfo.InvariantCulture));
			_builder.AppendLine(";");
			
			_map.ClearPrimaryKey(tableSpecs.Id);
		}
		
		public void CreatePrimaryKey(ITableSpecs tableSpecs, IPrimaryKeySpecs newSpecs)
		{
			_builder.Append(@"alter table ");
			_builder.Append(FireTable.Firename(tableSpecs));
			_builder.AppendLine(@""""); 
			_builder.Append(@"add "); 
			AddPrimaryKey(tableSpecs, newSpecs);
			_builder.AppendLine(";"); 
			
			AddPrimaryKeyMap(tableSpecs.Id, newSpecs);
		}
		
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

		public void ChangeFieldType(long tableId, string tableFullName, IFieldSpecs fieldSpecs)
		{
			_builder.Append(@"alter table ");
			_builder.Append(tableFullName);
			_builder.AppendLine(@"""");
			_builder.Append(@"alter ");
			_builder.Append(fieldSpecs.Name);
			_builder.Append(@" ");
			string typeName = FieldTypeName(fieldSpecs);
			_builder.Append(@" type ");
			_builder.Append(typeName);
			_builder.AppendLine(";");
			
			_map.UpdateField(tableId, fieldSpecs);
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
		/// Example: table 12 gives PK$12, foreign key 3 gives FK$12_3 and index 4 gives IX$12_4.
		/// The create and drop methods both rely on these names.
		/// </summary>
		private string PrimaryKeyName(long tableId)
		{
			return @"PK$" + IdToString(tableId);
		}
		
		private string ForeignKeyName(long tableId, int fkId)
		{
			return "FK$" + IdToString(tableId) + "_" + IdToString(fkId);
		}
		
		private string IndexName(long tableId, int indexId)
		{
			return @"IX$" + IdToString(tableId) + "_" + IdToString(indexId);
		}
		
		/// <summary>
		/// The invariant culture keeps ids free of group separators under any locale.
		/// </summary>
		private string IdToString(long id)
		{
			return id.ToString(CultureInfo.InvariantCulture);
		}

		public void CreatePackageRecord(long packageId, string packageName)
		{
			_map.AddPackage(packageId, packageName);
		}

		public void RenamePackageRecord(long packageId, string newName)
		{
			_map.RenamePackageRecord (packageId, newName);
		}
		
		public void DropPackageRecord(long packageId)
		{
			_map.RemovePackage (packageId);
		}
		
		public void GetCurrrentTimeStamp()
		{
			_builder.AppendLine("select current_timestamp as tstamp from rdb$database");
		}
		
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

		/// <summary>
		/// The connection uses the embedded server type, with the client library loaded from the
		/// application folder, SQL dialect 3 and pooling enabled.
		/// </summary>
		public static string GetConnectionString(string dbName)
		{
			FbConnectionStringBuilder connectStringBuilder = new FbConnectionStringBuilder();
			connectStringBuilder.Database = GetDatabasePath(dbName);
			connectStringBuilder.DataSource = @"localhost";
			connectStringBuilder.ServerType = FbServerType.Embedded;
			connectStringBuilder.UserID = @"SYSDBA";
			connectStringBuilder.Password = @"masterkey";
			
            connectStringBuilder.ClientLibrary = GetLibraryName();

			connectStringBuilder.Dialect = 3;
			connectStringBuilder.Pooling = true;
			return connectStringBuilder.ConnectionString;
		}

		private static string GetLibraryName()
		{
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
			// This resolves to Dependencies/x64/Embedded or Dependencies/x86/Embedded under the
			// base directory. The choice follows the bitness of the running process, not of the
			// OS.
			return Path.Combine(basePath, "Dependencies", PlatformFolder(), "fbclient.dll");
		}

		private static string PlatformFolder()
		{
			return PlatformFolder(Environment.Is64BitProcess);
		}
		
		internal static string PlatformFolder(bool is64bit)
		{
			if (is64bit)
			{
				return "x64/Embedded";
			}
			return "x86/Embedded";
		}

		internal static string GetDatabasePath(string name)
		{
			string folder = GetDatabaseFolder();
			string fileName = name + FileExtension;
			return Path.Combine(folder, fileName);
		}
		
		/// <summary>
		/// Database files live in CommonApplicationData under Velvizo Software/Firebird, named
		/// after the database with the .fdb extension.
		/// </summary>
		internal static string GetDatabaseFolder()
		{
			string commonDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			return Path.Combine(commonDocuments, FolderApp, FolderFirebird);
		}
	}
}
