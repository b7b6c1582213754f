/*
 * Creates a new table object in the solution model. A caller fills Request, optionally seeding it
 * with BlankValues, and then calls Execute. Execute opens the solution, starts a transaction and
 * validates the request before writing anything. Validation builds a provisional database spec
 * holding the new table plus the packages and tables its foreign keys point to, and has the table
 * spec check itself against that spec. If validation passes, the object, table, field, primary
 * key, index and foreign key rows are inserted in that order, the object is compiled, its
 * dependencies are saved and the transaction commits; otherwise it rolls back and the response
 * carries the message.
 */
using System;
using System.Collections.Generic;

using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;

using static Velvizo.ModelerEngine.Transport.SolutionDbBuilder.TablesEnum;
using Velvizo.ModelerEngine.Front;

namespace Velvizo.ModelerEngine.Commands.Tables
{
	public sealed class CreateTable : ICommand
	{
		#region PUBLIC
		public const int DefaultNumericIdLength = 8;

		/// <summary>
		/// Each command owns one instance, created with an empty object request and an empty
		/// TableInfo; TableInfo has a public setter so a caller can replace it whole.
		/// </summary>
		public class RequestInfo
		{
			public CreateObjectRequest ObjectInfo { get; private set; }

			public TableInfo TableInfo { get; set; }

			internal RequestInfo()
			{
				this.ObjectInfo = new CreateObjectRequest();
				this.TableInfo = new TableInfo();
			}
		}

		/// <summary>
		/// Execute sets Success on every path and fills UserErrorMessage only when validation
		/// fails.
		/// </summary>
		public class ResponseInfo : IResponse
		{
			// Undefined unless the operation succeeded
			public long TableId { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}

		private readonly Service _service;
		private readonly RequestInfo _request = new RequestInfo();
		private readonly ResponseInfo _response = new ResponseInfo();

		public RequestInfo Request
		{
			get { return _request; }
		}

		public ResponseInfo Response
		{
			get { return _response; }
		}

		internal CreateTable(Velvizo.ModelerEngine.Front.Service service)
		{
			this._service = service;
		}

		/// <summary>
		/// Seeds TableInfo with field number 1, named from the resource string, numeric with 8 and
		/// 0 as its size arguments. It then records field 1 as the primary key.
		/// </summary>
		public void BlankValues()
		{
			var builder = new TableInfoBuilder(this.Request.TableInfo);
			builder.AddFieldSelf(1, Res.strTableFieldsId, DBDataTypes.DBTypeNumeric, 8, 0, "", false, false, true, 1001);
			builder.AddPrimaryKeyPosition(1);
		}

		/// <summary>
		/// Validation reads through the connection before any row is written, so a rejected request
		/// leaves nothing to undo beyond the rollback.
		/// </summary>
		public void Execute()
		{
			using (var db = this._service.OpenSolution())
			using (var tx = db.BeginTransaction())
			{
				string errorMessage;
				if (ValidateRequest(db, out errorMessage))
				{
					this.ExecuteValidated(tx);
					this.Response.Success = true;
					tx.Commit();
				}
				else
				{
					this.Response.Success = false;
					this.Response.UserErrorMessage = errorMessage;
					tx.Rollback();
				}
			}
		}

		/// <summary>
		/// Runs three checks in order and returns the message of the first one that fails: the
		/// object request itself, building the stub spec, and the table spec against that stub.
		/// </summary>
		private bool ValidateRequest(IConnection db, out string errorMessage)
		{
			if (!this.Request.ObjectInfo.Validate(db, out errorMessage))
			{
				return false;
			}
			long packageId;
			string packageName;
			// The parent may be a package or another object; either way this resolves the package
			// that will own the table.
			GetContainerInfo(db, this.Request.ObjectInfo.ParentType, this.Request.ObjectInfo.ParentId, out packageId, out packageName);
			// Temporariamente adiciona-se ao esquema anterior um esquema provisório da tabela a criar para comparação e para
			// assegurar que o nome não está em uso, designadamente por outro objeto.
			IDatabaseSpecs dbSpecs;
			ITableSpecs tableSpecs;
			// Id 0 stands for the table being created, which has no id yet.
			if (!BuildStubDatabaseSpecs(db, 0L, this.Request.ObjectInfo.Name, packageId, packageName, this.Request.TableInfo, out dbSpecs, out tableSpecs, out errorMessage))
			{
				return false;
			}
			return tableSpecs.IsValid(dbSpecs, out errorMessage);
		}

		/// <summary>
		/// For a package container, the container id is the package id. Otherwise the object's own
		/// package is looked up and the object's name is discarded.
		/// </summary>
		public static void GetContainerInfo(IConnection db, ContainerType containerType, long containerId, out long packageId, out string packageName)
		{
			if (containerType == ContainerType.Package)
			{
				packageId = containerId;
				var package = PackageRecord.ReadFromSolution(db, packageId);
				packageName = package.Name;
			}
			else
			{
				string parentName;
				GetObjectNames.GetObjectData(db, containerId, out parentName, out packageId, out packageName);
			}
		}

		/// <summary>
		/// The spec holds only what validation needs: the new table, its package, and one entry for
		/// each table its foreign keys target.
		/// </summary>
		internal static bool BuildStubDatabaseSpecs(IConnection db, long modelTableId, string tableName, long packageId, string packageName,
			TableInfo tableInfo, out IDatabaseSpecs dbSpecs, out ITableSpecs tableSpecs, out string errorMessage)
		{
			TableInfoSpecs.GetTableSpecs(db, tableInfo, modelTableId, tableName, packageId, packageName, out tableSpecs);
			dbSpecs = StructureFactory.CreateDatabaseSpecs();
			dbSpecs.AddPackage(packageId, packageName);
			dbSpecs.AddTable(tableSpecs);
			// Processamento de referências
			foreach (var fk in tableSpecs.ForeignKeys.Values)
			{
				if (!BuildStubForeignKey(db, tableName, packageId, packageName, dbSpecs, fk, out errorMessage))
				{
					return false;
				}
			}
			// The out parameter must be assigned on success too, so it is set to empty.
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// A target id of 0 marks a key that points at the table being created, so that table's
		/// name and package are used instead of a lookup.
		/// </summary>
		internal static bool BuildStubForeignKey(IConnection db, string tableName, long packageId, string packageName, IDatabaseSpecs dbSpecs,
			IForeignKeySpecs fk, out string errorMessage)
		{
			var fktableSpecs = fk.TableTo;
			var fkTableInfo = TableInfoReader.ReadTable(db, fktableSpecs);
			long fkPackageId;
			string fkPackageName;
			string fkTableName;
			if (fktableSpecs == 0L)
			{
				fkPackageId = packageId;
				fkPackageName = packageName;
				fkTableName = tableName;
			}
			else
			{
				GetObjectNames.GetObjectData(db, fktableSpecs, out fkTableName, out fkPackageId, out fkPackageName);
			}
			// These ContainsKey checks keep a package or table shared by several keys from being
			// added twice.
			if (!dbSpecs.Packages.ContainsKey(fkPackageId))
			{
				dbSpecs.AddPackage(fkPackageId, fkPackageName);
			}
			ITableSpecs fkDependency;
			TableInfoSpecs.GetTableSpecs(db, fkTableInfo, fktableSpecs, fkTableName, fkPackageId, fkPackageName, out fkDependency);
			if (!dbSpecs.Tables.ContainsKey(fkDependency.Id))
			{
				dbSpecs.AddTable(fkDependency);
			}
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// The object row comes first because its id keys every later row. Compiling runs once all
		/// structure rows exist, and dependencies are saved after that.
		/// </summary>
		private void ExecuteValidated(ITransaction tx)
		{
			var objectId = this.CreateObjectRecord(tx);
			this.CreateTableRecord(tx, objectId);
			this.CreateFieldRecords(tx, objectId);
			CreatePrimaryKeyRecords(tx, objectId, this.Request.TableInfo);
			CreateIndexesRecords(tx, objectId, this.Request.TableInfo);
			CreateForeignKeysRecords(tx, objectId, this.Request.TableInfo);
			CompilerBridge.CompileSingleNewObject(tx, objectId);
			SaveDependencies(tx, objectId, this.Request.TableInfo);
			this.Response.TableId = objectId;
		}

		/// <summary>
		/// Registers the domain of each field that has one, and the target of each foreign key,
		/// then writes them all through the transaction.
		/// </summary>
		public static void SaveDependencies(ITransaction tx, long objectId, TableInfo table)
		{
			var updater = new DependencyUpdater(objectId);
			AddFieldDependencies(table, updater);
			AddForeignKeyDependencies(objectId, table, updater);
			updater.RunUpdate(tx);
		}

		private static void AddFieldDependencies(TableInfo table, DependencyUpdater updater)
		{
			foreach (var field in table.Fields.Values)
			{
				if (field.DomainId.HasValue)
				{
					updater.RegisterDependency((int)field.DomainId.Value);
				}
			}
		}

		private static void AddForeignKeyDependencies(long tableId, TableInfo table, DependencyUpdater updater)
		{
			foreach (var foreignKey in table.ForeignKeys.Values)
			{
				// Self-references are skipped. When called from ExecuteValidated,
				// CreateForeignKeyRecords has already replaced a target of 0 with objectId, so
				// this comparison catches them.
				if (foreignKey.TableToId != tableId)
				{
					updater.RegisterDependency(foreignKey.TableToId);
				}
			}
		}

		private long CreateObjectRecord(ITransaction tx)
		{
			return this.Request.ObjectInfo.SaveAsNewRecord(tx, UserObjectType.Table);
		}

		/// <summary>
		/// Column 1 holds the object id and column 2 the highest field number; for fields 1, 2 and
		/// 5 it stores 5.
		/// </summary>
		private void CreateTableRecord(ITransaction tx, long objectId)
		{
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, objectId },
				{ 2, this.GetMaxFieldNbr() }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.Table);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
		}

		/// <summary>
		/// Returns 0 when there are no fields; for keys {1, 4, 2} it returns 4.
		/// </summary>
		private int GetMaxFieldNbr()
		{
			int maxFieldNbr = 0;
			foreach (var fieldNbr in this.Request.TableInfo.Fields.Keys)
			{
				if (fieldNbr > maxFieldNbr)
				{
					maxFieldNbr = fieldNbr;
				}
			}
			return maxFieldNbr;
		}

		private void CreateFieldRecords(ITransaction tx, long objectId)
		{
			foreach (var field in this.Request.TableInfo.Fields.Values)
			{
				CreateField(tx, objectId, field);
			}
		}

		/// <summary>
		/// A field that uses a domain gets no definition row; InsertField then stores a null
		/// definition id and the domain id.
		/// </summary>
		internal static void CreateField(ITransaction tx, long objectId, TableInfo.FieldInfo field)
		{
			long? fieldDefId = null;
			if (!field.DomainId.HasValue)
			{
				// Não partilhado -> antepõe a definição
				fieldDefId = InsertFieldDefinition(tx, field.FieldDefinition);
			}
			InsertField(tx, objectId, field, fieldDefId);
		}

		private static long InsertFieldDefinition(ITransaction tx, FieldDefinitionRecord definition)
		{
			return definition.SaveAsNewRecord(tx);
		}

		private static void InsertField(ITransaction tx, long modelTableId, TableInfo.FieldInfo field, long? fieldDefId)
		{
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, modelTableId },
				{ 2, field.FieldNbr },
				{ 3, field.Name },
				{ 4, (int)field.DefinitionType },
				{ 5, fieldDefId },
				{ 6, field.DomainId },
				{ 7, field.AllowNulls },
				{ 8, field.AutoNumber },
				{ 9, field.AutoStart }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.Field);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
		}

		/// <summary>
		/// Positions are stored 1-based while the list is 0-based. For a list [1, 3] the rows are
		/// (1, 1) and (2, 3).
		/// </summary>
		internal static void CreatePrimaryKeyRecords(ITransaction tx, long objectId, TableInfo info)
		{
			for (var position = 1; position <= info.PrimaryKeyPositions.Count; position++)
			{
				var tablePosition = position - 1;
				var fieldId = info.PrimaryKeyPositions[tablePosition];
				InsertPrimaryKeyPosition(tx, objectId, position, fieldId);
			}
		}

		private static void InsertPrimaryKeyPosition(ITransaction tx, long objectId, int position, int fieldId)
		{
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, objectId },
				{ 2, position },
				{ 3, fieldId }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.PrimaryKeyPosition);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
		}

		internal static void CreateIndexesRecords(ITransaction tx, long objectId, TableInfo info)
		{
			foreach (var indexInfo in info.Indexes.Values)
			{
				CreateIndexRecords(tx, objectId, indexInfo);
			}
		}

		/// <summary>
		/// Writes the index header row, then one row per position keyed by object id, index number
		/// and a 1-based position.
		/// </summary>
		private static void CreateIndexRecords(ITransaction tx, long objectId, TableInfo.IndexInfo indexInfo)
		{
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, objectId },
				{ 2, indexInfo.IndexNbr },
				{ 3, indexInfo.Name },
				{ 4, indexInfo.Unique }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.Index);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
			// Positions
			for (var position = 1; position <= indexInfo.Positions.Count; position++)
			{
				var indexPosition = indexInfo.Positions[position - 1];
				InsertIndexPosition(tx, objectId, indexInfo.IndexNbr, position, indexPosition.FieldNbr, indexPosition.Descending);
			}
		}

		private static void InsertIndexPosition(ITransaction tx, long objectId, int indexNbr, int position, int fieldNbr, bool descending)
		{
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, objectId },
				{ 2, indexNbr },
				{ 3, position },
				{ 4, fieldNbr },
				{ 5, descending }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.IndexPosition);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
		}

		internal static void CreateForeignKeysRecords(ITransaction tx, long objectId, TableInfo info)
		{
			foreach (var foreignKey in info.ForeignKeys.Values)
			{
				CreateForeignKeyRecords(tx, objectId, foreignKey);
			}
		}

		/// <summary>
		/// This changes the request's own foreign key, so later steps such as SaveDependencies see
		/// the real table id instead of 0.
		/// </summary>
		private static void CreateForeignKeyRecords(ITransaction tx, long objectId, TableInfo.ForeignKey foreignKey)
		{
			if (foreignKey.TableToId == 0L)
			{
				// Referência recursiva pela própria tabela
				foreignKey.TableToId = objectId;
			}
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, objectId },
				{ 2, foreignKey.FKNbr },
				{ 3, foreignKey.Name },
				{ 4, foreignKey.TableToId }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.ForeignKey);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
			// Positions
			for (var position = 1; position <= foreignKey.Fields.Count; position++)
			{
				var fieldId = foreignKey.Fields[position - 1];
				InsertForeignKeyPosition(tx, objectId, foreignKey.FKNbr, position, fieldId);
			}
		}

		private static void InsertForeignKeyPosition(ITransaction tx, long objectId, int fkNbr, int position, int fieldNbr)
		{
			var dict = new Dictionary<int, Cell>()
			{
				{ 1, objectId },
				{ 2, fkNbr },
				{ 3, position },
				{ 4, fieldNbr }
			};
			// Recebe no parâmetro o Id da chave da nova tabela - não utilizado neste caso
			long id;
			var dbInfo = SolutionDbBuilder.GetTableId(ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.ForeignKeyPosition);
			tx.GetTable(dbInfo).Editor.Insert(dict, out id);
		}

		/// <summary>
		/// Returns the same object as Response, typed as IResponse.
		/// </summary>
		public IResponse GetResponse()
		{
			return this._response;
		}
		#endregion
	}
}
