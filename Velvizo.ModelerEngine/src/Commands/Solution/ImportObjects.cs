/*
 * Reads an export packet from Request.Path with DataContractSerializer, then imports it into the
 * solution over one connection in a fixed order: packages, folders, domains, tables without
 * foreign keys, tables in full, image libraries, styles, modules and forms. Each object is
 * consolidated by package id and name. An existing object of the same type is locked, moved if its
 * folder changed, then updated. An existing object of another type fails, and an unknown one is
 * created. Every outcome goes to Response.Results, keyed by "package.name". The ImportContext and
 * its cache set up in ProcessFile are shared by every import step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Exchange;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
	/// <summary>
	/// Reads an export file on disk, then executes the necessary commands to create the packages, tables and other
	/// objects in the target solution.
	/// </summary>
	public sealed class ImportObjects: ICommand
	{
		/// <summary>
		/// Used to open solution connections, take object locks, build nested commands and run
		/// them.
		/// </summary>
		private readonly Service _service;
		private PacketExport _packet;
		/// <summary>
		/// _totalObjects and _counter feed the Progress event: the total is fixed before importing,
		/// and the counter rises once per distinct result name.
		/// </summary>
		private int _totalObjects;
		private int _counter;
		/// <summary>
		/// Created in ProcessFile and bound to that method's connection, so import steps only work
		/// while ProcessFile's using block is open.
		/// </summary>
		private ImportContext _context;

		public event EventHandler<ImpactStepEventArgs> Progress;

		public event EventHandler<ReplaceObjectEventArgs> Replace;

		public RequestInfo Request { get; } = new RequestInfo();
		public ResponseInfo Response { get; } = new ResponseInfo();

		public IResponse GetResponse()
		{
			return Response;
		}

		internal ImportObjects(Service service)
		{
			_service = service;
		}

		/// <summary>
		/// ReadFile must run first because it sets _packet. An exception from either step leaves
		/// Success false and ElapsedTime unset.
		/// </summary>
		public void Execute()
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			ReadFile();
			ProcessFile();
			Response.Success = true;
			stopwatch.Stop();
			Response.ElapsedTime = stopwatch.Elapsed;
		}

		private void ReadFile()
		{
			DataContractSerializer ser = new DataContractSerializer(typeof (PacketExport));
			// FileShare.ReadWrite lets the file be read even while another handle has it open for
			// writing.
			using (FileStream fileStream = File.Open(
				Request.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				_packet = (PacketExport) ser.ReadObject(fileStream);
			}
		}

		private void ProcessFile()
		{
			using (IConnection connection = _service.OpenSolution())
			{
				// Folders go before other objects so their ids exist when FolderId is resolved.
				// Tables are imported twice: first without foreign keys, then in full, and the
				// second pass finds the rows made by the first and updates them.
				_context = new ImportContext(connection, _service, new ImportCache());
				CountObjects();
				ImportPackages();
				ImportFolders();
				ImportDomains();
				ImportTablesWithoutForeignKeys();
				ImportForeignKeys();
				ImportImageLibraries();
				ImportStyles();
				ImportModules();
				ImportForms();
			}
		}

		/// <summary>
		/// Runs before ImportPackages clears failed packages, so objects of a failed package still
		/// count toward the total.
		/// </summary>
		private void CountObjects()
		{
			_totalObjects = 0;
			_counter = 0;
			foreach (PackageExport package in _packet.Packages.Values)
			{
				foreach (IObjectExport export in package.Objects.Values)
					_totalObjects++;
			}
		}

		/// <summary>
		/// Try to create or update all the packages in the solution. Fail packages that fail creation or update.
		/// For packages that fail, fail all the objects that belong to the package.
		/// </summary>
		private void ImportPackages()
		{
			foreach (PackageExport package in _packet.Packages.Values)
			{
				string error;
				// On success every object gets the package's Id, which later lookups use as
				// PackageId. On failure each object gets a failed row, and the collection is
				// emptied so no later step touches it.
				if (package.Consolidate(_context, out error))
				{
					foreach (IObjectExport export in package.Objects.Values)
						export.Object.PackageId = package.Package.Id;
				}
				else
				{
					FailObjectsInPackage(package, error);
					package.Objects.Clear();
				}
			}
		}

		private void ImportFolders()
		{
			foreach (PackageExport package in _packet.Packages.Values)
			{
				// UpdateFolderIds runs after CreateFolders so folder ids are set. It resolves each
				// FolderName through the same package's Objects, so the parent folder must be in
				// that package export.
				CreateFolders(package);
				UpdateFolderIds(package);
			}
		}

		private void CreateFolders(PackageExport export)
		{
			foreach (IObjectExport objectExport in export.Objects.Values)
			{
				FolderExport folder = objectExport as FolderExport;
				// A folder already imported as the parent of an earlier folder is consolidated
				// again here, which finds it in the solution and updates it. AddResult keeps that
				// from counting twice.
				if (folder != null)
					ImportObjectWithFolders(folder);
			}
		}

		private static void UpdateFolderIds(PackageExport export)
		{
			foreach (IObjectExport objectExport in export.Objects.Values)
			{
				// Overwrites FolderId for every object with a FolderName, folders included.
				if (!String.IsNullOrEmpty(objectExport.Object.FolderName))
					objectExport.Object.FolderId = export.Objects[objectExport.Object.FolderName].Object.Id;
			}
		}

		private void ImportDomains()
		{
			foreach (PackageExport package in _packet.Packages.Values)
			foreach (IObjectExport objectExport in package.Objects.Values)
			{
				DomainExport export = objectExport as DomainExport;
				if (export != null)
					ImportObjectItself(export);
			}
		}

		private void ImportTablesWithoutForeignKeys()
		{
			foreach (PackageExport package in _packet.Packages.Values)
			foreach (IObjectExport objectExport in package.Objects.Values)
			{
				TableExport export = objectExport as TableExport;
				if (export != null)
					ImportObjectItself(export.GetNoForeignKeysVersion());
			}
		}

		private void ImportForeignKeys()
		{
			foreach (PackageExport package in _packet.Packages.Values)
			foreach (IObjectExport objectExport in package.Objects.Values)
			{
				TableExport export = objectExport as TableExport;
				if (export != null)
					ImportObjectItself(export);
			}
		}

		private void ImportImageLibraries()
		{
			foreach (PackageExport package in _packet.Packages.Values)
			foreach (IObjectExport objectExport in package.Objects.Values)
			{
				ImageLibExport export = objectExport as ImageLibExport;
				if (export != null)
					ImportObjectItself(export);
			}
		}

		private void ImportStyles()
		{
			foreach (PackageExport package in _packet.Packages.Values)
				foreach (IObjectExport objectExport in package.Objects.Values)
				{
					StyleExport export = objectExport as StyleExport;
					if (export != null)
						ImportObjectItself(export);
				}
		}

		private void ImportModules()
		{
			foreach (PackageExport package in _packet.Packages.Values)
				foreach (IObjectExport objectExport in package.Objects.Values)
				{
					ModuleExport export = objectExport as ModuleExport;
					if (export != null)
						ImportObjectItself(export);
				}
		}

		private void ImportForms()
		{
			foreach (PackageExport package in _packet.Packages.Values)
				foreach (IObjectExport objectExport in package.Objects.Values)
				{
					FormExport export = objectExport as FormExport;
					if (export != null)
						ImportObjectItself(export);
				}
		}

		/// <summary>
		/// Recursively import the folder that contains a given object and then the object itself, if possible.
		/// </summary>
		private long ImportObjectWithFolders(IObjectExport export)
		{
			// When the parent folder fails, no consolidation is attempted, a failed row is
			// recorded and 0 is returned.
			if (ImportParentFolderIfNeeded(export))
				return ImportObjectItself(export);
			AddResult(CreateRow(export, false, "Parent folder did not import"));
			return 0;
		}

		/// <summary>
		/// Recursively ensure that if the object belongs in a folder, that folder has been imported.
		/// </summary>
		private bool ImportParentFolderIfNeeded(IObjectExport export)
		{
			if (String.IsNullOrEmpty(export.Object.FolderName))
				return true;
			long folderId;
			// Checks the import cache, then the solution database, and only then imports the
			// parent from the packet. This recursion climbs the folder chain until it reaches an
			// object with no FolderName.
			if (!ParentFolderExists(export, out folderId))
				folderId = ImportParentFolder(export);
			export.Object.FolderId = folderId;
			// A zero id means the parent could not be imported, and that stops the child.
			return folderId > 0;
		}

		private bool ParentFolderExists(IObjectExport export, out long folderId)
		{
			return _context.Cache.TryGetId(export.Object.PackageName,
				export.Object.FolderName, UserObjectType.Folder, out folderId)
			|| ParentFolderInSolution(export, out folderId);
		}

		private bool ParentFolderInSolution(IObjectExport export, out long folderId)
		{
			ObjectRecord record = export.Object;
			UserObjectType userType;
			// Relies on PackageId having been set in ImportPackages.
			bool exists = ObjectExists(record.PackageId, record.FolderName, out folderId, out userType);
			return exists && userType == UserObjectType.Folder;
		}

		private bool ObjectExists(long packageId, string name, out long objectId, out UserObjectType type)
		{
			// Queries the object table where field 3 equals the package id and field 5 equals the
			// name. From the first matching row it reads field 1 as the id and field 2 as the
			// type. With no row the type stays 0 and the method returns false.
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			using (ICursor cursor = _context.Db.CreateCursor(tableId, 3, 1))
			{
				cursor.Specs.AddFieldRange(1, 2);
				cursor.Specs.AddEqualCondition(3, packageId);
				cursor.Specs.AddEqualCondition(5, name);
				cursor.Open();
				objectId = 0;
				type = 0;
				if (cursor.Next())
				{
					cursor.Read(1, out objectId);
					int value = 0;
					cursor.Read(2, out value);
					type = (UserObjectType) value;
				}
				return type != 0;
			}
		}

		private long ImportParentFolder(IObjectExport export)
		{
			// Finds the parent folder's export by package name and folder name inside the packet.
			IObjectExport folder = _packet.Packages[export.Object.PackageName].
				Objects[export.Object.FolderName];
			return ImportObjectWithFolders(folder);
		}

		/// <summary>
		/// Add or update the object and register it in the import cache.
		/// </summary>
		private long ImportObjectItself(IObjectExport export)
		{
			string error;
			// The object is registered in the cache even on failure, flagged as failed, so later
			// lookups can tell it apart.
			bool success = Consolidate(export, out error);
			AddResult(CreateRow(export, success, error));
			ObjectRecord record = export.Object;
			_context.Cache.Register(record.PackageName, record.Name, record.Id,
				export.Object.ObjectType, !success);
			return export.Object.Id;
		}

		private bool Consolidate(IObjectExport export, out string error)
		{
			ObjectRecord record;
			// Matching is by package id and object name only. The type is checked afterwards.
			if (ObjectRecord.TryLoadFromSolution(_context.Db, export.Object.PackageId, export.Object.Name, out record))
				return ConsolidateExisting(export, out error, record);
			return export.ConsolidateNew(_context, out error);
		}

		private bool ConsolidateExisting(IObjectExport export, out string error, ObjectRecord local)
		{
			// The same type reuses the local Id. Another type fails, and the Id is reset to 0.
			if (local.ObjectType == export.Object.ObjectType)
			{
				export.Object.Id = local.Id;
				// Replace is raised before the update whether or not the lock was acquired. The
				// using block releases the lock after the update.
				using (LockAccess access = _service.TryLock(export.Key))
				{
					Replace?.Invoke(this, new ReplaceObjectEventArgs { Key = export.Key, ObjectId = export.Object.Id });
					return TryUpdateObject(export, out error, local, access);
				}
			}
			else
				return FailWrongObjectType(export, out error);
		}

		private bool TryUpdateObject(IObjectExport export, out string error, ObjectRecord local,
			LockAccess access)
		{
			if (access.LockAcquired)
			{
				ChangeObjectProperties(export, local);
				// The description is written before the move. ConsolidateUpdate runs only if the
				// move succeeded, because of the short-circuit &&.
				return MoveObject(export, local, out error) && export.ConsolidateUpdate(_context, out error);
			}
			error = access.LockErrorMessage;
			return false;
		}

		private static bool FailWrongObjectType(IObjectExport export, out string error)
		{
			export.Object.Id = 0;
			error = string.Format("Another {0}.'{1}' already exists with an incompatible object type.",
				export.Object.PackageName, export.Object.Name);
			return false;
		}

		private bool MoveObject(IObjectExport export, ObjectRecord local, out string error)
		{
			// Moves only when the folder names differ. An equal name returns success with an empty
			// error.
			if (export.Object.FolderName != local.FolderName)
				return MoveObject(export, out error);
			error = "";
			return true;
		}

		private bool MoveObject(IObjectExport export, out string error)
		{
			MoveObject command = _service.CommandFactory.MoveObject();
			command.Request.ObjectId = export.Object.Id;
			// A null FolderId targets the package root, otherwise the folder.
			if (export.Object.FolderId == null)
			{
				command.Request.TargetType = ContainerType.Package;
				command.Request.TargetId = export.Object.PackageId;
			}
			else
			{
				command.Request.TargetType = ContainerType.Folder;
				command.Request.TargetId = (int) export.Object.FolderId.Value;
			}
			// The nested command's own success flag and user message become this object's result.
			_service.ExecuteDebug(command);
			error = command.Response.UserErrorMessage;
			return command.Response.Success;
		}

		private void ChangeObjectProperties(IObjectExport export, ObjectRecord local)
		{
			if (PropertiesModified(export, local))
				ModifyProperties(export);
		}

		private static bool PropertiesModified(IObjectExport export, ObjectRecord local)
		{
			// Only the description is compared, so other property changes do not trigger
			// ModifyProperties.
			return export.Object.Description != local.Description;
		}

		private void ModifyProperties(IObjectExport export)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			// Cells are keyed by field number: field 1 carries the object id, as ObjectExists
			// reads it, and field 8 the description.
			Dictionary<int, Cell> values = new Dictionary<int, Cell>
				{
					{1, export.Object.Id},
					{8, export.Object.Description}
				};
			// Opens its own connection and transaction and commits at once, apart from the import
			// context's connection.
			using (IConnection connection = _service.OpenSolution())
			{
				using (ITransaction transaction = connection.BeginTransaction())
				{
					transaction.GetTable(tableId).Editor.Update(values);
					transaction.Commit();
				}
			}
		}

		private void FailObjectsInPackage(PackageExport package, string packageError)
		{
			foreach (IObjectExport export in package.Objects.Values)
			{
				// For example, a package error "X" yields "Owning package failed import. X" for
				// each of its objects.
				string error = String.Format("Owning package failed import. {0}", packageError);
				FailExport(export, error);
			}
		}

		private void FailExport(IObjectExport export, string message)
		{
			AddResult(CreateRow(export, false, message));
		}

		private static ResultRow CreateRow(IObjectExport export, bool success, string error)
		{
			return new ResultRow
				{
					ObjectId = export.Object.Id,
					ObjectType = export.Object.ObjectType,
					ObjectName = export.Object.Name,
					PackageName = export.Object.PackageName,
					ErrorMessage = error,
					Success = success
				};
		}

		private void AddResult(ResultRow row)
		{
			string name = row.FullName;
			// A name advances the counter only the first time it appears. A success never replaces
			// an existing row, while a failure always does. Example: table "P.T" succeeds in the
			// first pass (counter becomes 1) and fails in the second, so its row becomes the
			// failure and the counter stays 1.
			bool alreadyListed = Response.Results.ContainsKey(name);
			if (!alreadyListed)
			{
				_counter++;
				Progress?.Invoke(this, new ImpactStepEventArgs(_counter, _totalObjects));
			}
			if (row.Success)
			{
				if (!alreadyListed)
					Response.Results.Add(name, row);
			}
			else
			{
				Response.Results.Remove(name);
				Response.Results.Add(name, row);
			}
		}

		public sealed class RequestInfo
		{
			public string Path { get; set; }
		}

		public sealed class ResponseInfo: IResponse
		{
			public ResponseInfo()
			{
				// Results is created here and has a private setter, so callers can change its
				// contents but not replace it.
				Results = new Dictionary<string, ResultRow>();
			}

			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
			public Dictionary<string, ResultRow> Results { get; private set; }
			public TimeSpan ElapsedTime { get; set; }
		}

		public class ResultRow
		{
			public long ObjectId { get; set; }
			public string PackageName { get; set; }
			public string ObjectName { get; set; }
			public UserObjectType ObjectType { get; set; }
			public bool Success { get; set; }
			public string ErrorMessage { get; set; }

			public string FullName
			{
				// Used as the Results key, for example PackageName "Sales" and ObjectName "Orders"
				// give "Sales.Orders".
				get { return PackageName + "." + ObjectName; }
			}
		}
	}
}
