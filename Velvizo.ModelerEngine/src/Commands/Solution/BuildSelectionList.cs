/*
 * Collects the selected packages, folders and objects into three lists in a response, expanding
 * every folder into its contents. Execute first queues the selected folders, then reads the
 * top-level objects of each selected package, then drains the folder queue, then adds the directly
 * selected objects. Each object row passes through ProcessRow, which records an object id at most
 * once and queues any folder it finds. _stack and _printed are shared by all these steps and are
 * recreated on every run.
 */
using System;
using System.Collections.Generic;

using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class BuildSelectionList
		: ICommand
	{
		public RequestInfo Request { get; private set; }

		public ResponseInfo Response { get; private set; }

		/// <summary>
		/// Folders still waiting for their contents to be read; rows found while reading contents
		/// may push more folders.
		/// </summary>
		private FolderStack _stack;

		readonly Service _service;

		/// <summary>
		/// Ids of objects already added to the response, so an object reached through a package, a
		/// folder and a direct selection is listed once.
		/// </summary>
		HashSet<long> _printed;

		public IResponse GetResponse() => Response;

		internal BuildSelectionList(Service service)
		{
			Request = new RequestInfo();
			Response = new ResponseInfo();
			_service = service;
		}

		public void Execute()
		{
			using (IConnection db = _service.OpenSolution())
			{
				Execute(db);
			}

			// Success is set only after the whole run returns, so an exception leaves it false.
			Response.Success = true;
		}

		void Execute(IConnection db)
		{
			// Fresh state on each run, so a repeated Execute does not skip objects recorded by the
			// previous one.
			_stack = new FolderStack();
			_printed = new HashSet<long>();

			foreach (long folderId in Request.SelectedFolders)
			{
				if (!_stack.Contains(folderId))
				{
					_stack.Push(folderId);
				}
			}

			// Packages are read before the stack is drained, so folders found inside them are
			// expanded in the same loop.
			foreach (long packageId in Request.SelectedPackages)
			{
				ProcessPackage(db, packageId);
			}

			// Example: package P holds folder F, which holds object O; ProcessPackage adds F and
			// pushes it, popping F lists O, and ProcessObject(F) then skips F because it is
			// already recorded.
			while (_stack.Count > 0)
			{
				long folderId = _stack.Pop();

				ProcessFolder(db, folderId);
			}

			// Objects already listed through a package or folder are skipped by ProcessRow.
			foreach (long objectId in Request.SelectedNonFolders)
			{
				ProcessObject(db, objectId);
			}
		}

		void ProcessPackage(IConnection db, long packageId)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

			using (ICursor cursor = db.CreateCursor(tableId, 2, 0))
			{
				cursor.Specs.AddFieldRange(1, 5);

				// The joined field is read back as column 6, the package name, in ProcessRow.
				var target = cursor.Specs.BaseView.AddForeignKey(Constants.ObjectPackage_FK, 1);

				target.AddField(2);

				// Column 3 must equal the package and column 4 must be null, limiting this to rows
				// without a column 4 value.
				cursor.Specs.AddEqualCondition(3, packageId);
				cursor.Specs.AddEqualCondition(4, null as long?);
				cursor.Open();

				while (cursor.Next())
				{
					ProcessRow(cursor);
				}
			}

			// The package entry goes in after its objects; if no package row matches, nothing is
			// added for it.
			PrintPackage(db, packageId);
		}

		void PrintPackage(IConnection db, long packageId)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);

			using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
			{
				cursor.Specs.AddField(2);

				cursor.Specs.AddEqualCondition(1, packageId);

				cursor.Open();

				if (cursor.Next())
				{
					string name = null;

					// Index 1 is the only field added, field 2 of the package table.
					cursor.Read(1, out name);

					var selectedObject = new SelectedObject
					{
						PackageId = packageId,
						PackageName = name,
						Type = DevObjectType.Package
					};

					Response.Packages.Add(selectedObject);
				}
			}
		}

		void ProcessFolder(IConnection db, long folderId)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

			using (ICursor cursor = db.CreateCursor(tableId, 2, 0))
			{
				cursor.Specs.AddFieldRange(1, 5);

				var target = cursor.Specs.BaseView.AddForeignKey(Constants.ObjectPackage_FK, 1);

				target.AddField(2);

				// Rows whose column 4 holds the folder id are the folder's contents.
				cursor.Specs.AddEqualCondition(4, folderId);
				cursor.Open();

				while (cursor.Next())
				{
					ProcessRow(cursor);
				}
			}

			// Adds the folder's own row, which lists selected folders; a folder found through
			// ProcessRow is already recorded and skipped here.
			ProcessObject(db, folderId);
		}

		void ProcessObject(IConnection db, long objectId)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

			using (ICursor cursor = db.CreateCursor(tableId, 2, 0))
			{
				cursor.Specs.AddFieldRange(1, 5);

				var target = cursor.Specs.BaseView.AddForeignKey(Constants.ObjectPackage_FK, 1);

				target.AddField(2);

				cursor.Specs.AddEqualCondition(1, objectId);
				cursor.Open();

				while (cursor.Next())
				{
					ProcessRow(cursor);
				}
			}
		}

		private void ProcessRow(ICursor cursor)
		{
			long objectId = 0;

			cursor.Read(1, out objectId);

			// The id check comes before any other read, so repeated rows cost one lookup.
			if (!_printed.Contains(objectId))
			{
				_printed.Add(objectId);

				int type = 0;
				long packageId = 0;
				string name = null;
				string packageName = null;

				cursor.Read(2, out type);
				cursor.Read(3, out packageId);
				cursor.Read(5, out name);
				cursor.Read(6, out packageName);

				UserObjectType userType = (UserObjectType)type;

				var selectedObject = new SelectedObject
				{
					ObjectId = objectId,
					ObjectName = name,
					PackageId = packageId,
					PackageName = packageName,
					Type = ObjectRecord.GetDevType(userType)
				};

				// Folders go on the stack, so expansion goes depth first until no unseen folder
				// remains.
				if (userType == UserObjectType.Folder)
				{
					_stack.Push(objectId);

					Response.Folders.Add(selectedObject);
				}
				else
				{
					Response.NonFolderObjects.Add(selectedObject);
				}
			}
		}

		/// <summary>
		/// Pairs the stack with a set for fast membership checks; Contains is true only while a
		/// folder is pending, so a popped folder can be pushed again.
		/// </summary>
		private sealed class FolderStack
		{
			readonly Stack<long> _folderStack;

			readonly HashSet<long> _foldersInStack;

			public FolderStack()
			{
				_folderStack = new Stack<long>();

				_foldersInStack = new HashSet<long>();
			}

			public void Push(long folderId)
			{
				_folderStack.Push(folderId);

				_foldersInStack.Add(folderId);
			}

			public long Pop()
			{
				long folderId = _folderStack.Pop();

				_foldersInStack.Remove(folderId);

				return folderId;
			}

			public bool Contains(long folderId) => _foldersInStack.Contains(folderId);

			public int Count => _folderStack.Count;
		}

		/// <summary>
		/// All three lists start empty; the caller fills them before Execute.
		/// </summary>
		public sealed class RequestInfo
		{
			public List<long> SelectedPackages { get; private set; }

			public List<long> SelectedFolders { get; private set; }

			public List<long> SelectedNonFolders { get; private set; }

			public RequestInfo()
			{
				SelectedPackages = new List<long>();
				SelectedFolders = new List<long>();
				SelectedNonFolders = new List<long>();
			}
		}

		public sealed class ResponseInfo : IResponse
		{
			public List<SelectedObject> NonFolderObjects { get; private set; }

			public List<SelectedObject> Folders { get; private set; }

			public List<SelectedObject> Packages { get; private set; }

			public bool Success { get; set; }

			public string UserErrorMessage { get; set; }

			public ResponseInfo()
			{
				NonFolderObjects = new List<SelectedObject>();

				Folders = new List<SelectedObject>();

				Packages = new List<SelectedObject>();
			}
		}

		public sealed class SelectedObject
		{
			public long ObjectId { get; set; }

			public string ObjectName { get; set; }

			public long PackageId { get; set; }

			public string PackageName { get; set; }

			public DevObjectType Type { get; set; }
		}
	}
}
