/*
 * Checks and stores a request to create a user object inside a package or a folder. Validate runs
 * its checks in a fixed order: reserved library names, identifier rules, existence of the parent
 * container, then a name clash within the owning package. It stops at the first failure and hands
 * back that message. SaveAsNewRecord runs no checks of its own; it resolves the owning package and
 * inserts one Object row. CopyFrom fills the request from an existing ObjectRecord.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Solution
{
	public sealed class CreateObjectRequest
	{
		/// <summary>
		/// Validate returns this when NameAvailable finds a row with the same name in the resolved
		/// package.
		/// </summary>
		public const string NameTaken = "There is already another object with the same name.";

		/// <summary>
		/// Decides how ParentId is read: a Package id is used directly, while a Folder id has its
		/// package looked up.
		/// </summary>
		public ContainerType ParentType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public long ParentId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string Description { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Validate(IConnection db, out string errorMessage)
		{
			if(!ValidateReservedObjectName(Name, out errorMessage))
				return false;
			if(!Identifiers.Validate(Name, out errorMessage))
				return false;
			// The container check runs before GetPackageId because, for a Folder parent,
			// GetFolderPackageId needs a matching record to exist.
			if(!ValidContainer(db, ParentType, ParentId, out errorMessage))
				return false;

			var packageId = GetPackageId(db, ParentType, ParentId);
			if(!NameAvailable(db, packageId, Name))
			{
				errorMessage = NameTaken;
				return false;
			}

			// On success errorMessage is an empty string, not null.
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ValidateReservedObjectName(string name, out string error)
		{
			// Rejects any name that CompilerServices reports as a library name, and the message
			// quotes the rejected name.
			if(CompilerServices.IsLibraryName(name))
			{
				error = string.Format("Name '{0}' is reserved.", name);
				return false;
			}
			error = "";
			return true;
		}

		/// <summary>
		/// Reads PackageId and Name for one object id. When no row matches, it returns false with
		/// packageId 0 and previousName empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GetObjectData(IConnection db, long objectId, out string previousName, out long packageId)
		{
			var objectTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			using(var cursor = db.CreateCursor(objectTable, 0, 1))
			{
				cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.PackageId);
				cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.Name);
				cursor.Specs.AddEqualCondition(1, objectId); // Use primary key index.
				cursor.Open();
				if(cursor.Next())
				{
					// Read indexes follow the AddField order, so 1 is PackageId and 2 is Name.
					cursor.Read(1, out packageId);
					cursor.Read(2, out previousName);
					return true;
				}
				packageId = 0;
				previousName = "";
				return false;
			}
		}

		/// <summary>
		/// Inserts without validating. A Folder parent sets FolderId and that folder's package,
		/// while a Package parent leaves FolderId null. Returns the ObjectId that Insert reports.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long SaveAsNewRecord(ITransaction tx, UserObjectType objectType)
		{
			var packageId = GetPackageId(tx.Parent, ParentType, ParentId);
			long? folderId = null;
			if(ParentType == ContainerType.Folder)
				folderId = ParentId;

			// One timestamp feeds both CreateTime and ModifyTime, so a new record starts with the
			// two equal.
			var modifTime = System.DateTime.UtcNow;

			// USName holds Name upper-cased with the invariant culture, so "Orders" is stored as
			// "ORDERS".
			var values = new Dictionary<int, Cell>
			{
				{ SolutionDbBuilder.ObjectFields.ObjectType, (int)objectType },
				{ SolutionDbBuilder.ObjectFields.PackageId,  packageId },
				{ SolutionDbBuilder.ObjectFields.FolderId,   folderId },
				{ SolutionDbBuilder.ObjectFields.Name,       Name },
				{ SolutionDbBuilder.ObjectFields.CreateTime, modifTime },
				{ SolutionDbBuilder.ObjectFields.ModifyTime, modifTime },
				{ SolutionDbBuilder.ObjectFields.Description,Description },
				{ SolutionDbBuilder.ObjectFields.USName,     Name.ToUpperInvariant() }
				// ObjectId comes from an identity column.
			};
			var objectTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			long objectId;
			tx.GetTable(objectTable).Editor.Insert(values, out objectId);
			return objectId;
		}

		/// <summary>
		/// A Package container is its own package id. Any other container type is resolved as a
		/// folder through GetFolderPackageId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		long GetPackageId(IConnection db, ContainerType containerType, long containerId)
		{
			if(containerType == ContainerType.Package)
				return containerId;
			return GetFolderPackageId(db, containerId);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		long GetFolderPackageId(IConnection db, long folderId)
		{
			var objectTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			using(var cursor = db.CreateCursor(objectTable, 0, 1))
			{
				cursor.Specs.AddField(SolutionDbBuilder.ObjectFields.PackageId);
				cursor.Specs.AddEqualCondition(1, folderId); // Use primary key index.
				cursor.Open();
				// A row must be found before Read, and the message names the missing folder id.
				CommonTools.CursorNextRequired(cursor, "No Folder found with ID '{0}'.", folderId);
				cursor.Read(1, out long packageId);
				return packageId;
			}
		}

		/// <summary>
		/// True when no row in the package matches the name. For example, an existing "Orders" in
		/// package 7 makes "Orders" unavailable in package 7.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NameAvailable(IConnection db, long packageId, string name)
		{
			var objectTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
			using(var cursor = db.CreateCursor(objectTable, 3, 1))
			{
				cursor.Specs.AddField(1);
				cursor.Specs.AddEqualCondition(3, packageId);
				cursor.Specs.AddEqualCondition(5, name);
				cursor.Open();
				return !cursor.Next(); // No rows found with same criteria.
			}
		}

		/// <summary>
		/// Only Folder and Package containers are checked for existence; any other container type
		/// passes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool ValidContainer(IConnection db, ContainerType containerType, long containerId, out string errorMessage)
		{
			if(containerType == ContainerType.Folder && !FolderExists(db, containerId))
			{
				errorMessage = "The parent container does not exist.";
				return false;
			}
			if(containerType == ContainerType.Package && !PackageExists(db, containerId))
			{
				errorMessage = "The parent package does not exist.";
				return false;
			}
			errorMessage = "";
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		bool FolderExists(IConnection db, long folderId)
		{
			var folderTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Folder);
			using(var cursor = db.CreateCursor(folderTable, 0, 1))
			{
				cursor.Specs.AddField(1); // Check that record exists.
				cursor.Specs.AddEqualCondition(1, folderId);
				cursor.Open();
				return cursor.Next();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		bool PackageExists(IConnection db, long packageId)
		{
			var packageTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
			using(var cursor = db.CreateCursor(packageTable, 0, 1))
			{
				cursor.Specs.AddField(1); // Check that record exists.
				cursor.Specs.AddEqualCondition(1, packageId);
				cursor.Open();
				return cursor.Next();
			}
		}

		/// <summary>
		/// A null FolderId means the object sits directly in its package. Otherwise the folder
		/// becomes the parent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyFrom(ObjectRecord record)
		{
			if(record.FolderId == null)
			{
				ParentType = ContainerType.Package;
				ParentId = record.PackageId;
			}
			else
			{
				ParentType = ContainerType.Folder;
				ParentId = (int)record.FolderId.Value;
			}
			Description = record.Description;
			Name = record.Name;
		}
	}
}
