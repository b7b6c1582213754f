/*
 * Builds the model tree of the solution: packages keyed by id hold their top-level folders, and
 * each folder holds its subfolders. Expansion flags and the selected node come from user
 * preferences. Execute runs every step on one connection in a fixed order. Packages must exist
 * before they are flagged and before folders are distributed. All folders must be in _folders
 * before DistributeFolders links children to parents, because a child may come before its parent
 * in cursor order. Folders reach the caller only through the Packages hierarchy, since _folders is
 * private.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class LoadModelTree : ICommand
	{
		public sealed class ResponseRecord : IResponse
		{
			/// <summary>
			/// Keyed by package id; LoadPackage uses Dictionary.Add, so a duplicate id in the table
			/// throws ArgumentException.
			/// </summary>
			public Dictionary<long, PackageRecord> Packages { get; private set; }
			/// <summary>
			/// Holds the raw preference string as returned; it is not parsed or checked against the
			/// loaded ids.
			/// </summary>
			public string SelectedKey { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }

			public ResponseRecord()
			{
				Packages = new Dictionary<long, PackageRecord>();
			}
		}

		public sealed class PackageRecord : IFolderContainer
		{
			public long Id { get; set; }
			public string Name { get; set; }
			public bool Expanded { get; set; }
			public List<FolderRecord> Folders { get; private set; }

			public PackageRecord()
			{
				Folders = new List<FolderRecord>();
			}
		}

		public sealed class FolderRecord : IFolderContainer
		{
			public long Id { get; set; }
			public long PackageId { get; set; }
			public long? ParentFolderId { get; set; }
			public string Name { get; set; }
			public bool Expanded { get; set; }
			public List<FolderRecord> Folders { get; private set; }

			public FolderRecord()
			{
				Folders = new List<FolderRecord>();
			}
		}

		/// <summary>
		/// Lets GetContainer return either a package or a folder, so DistributeFolders can append
		/// through one Folders list.
		/// </summary>
		private interface IFolderContainer
		{
			List<FolderRecord> Folders { get; }
		}

		private readonly ResponseRecord _response;
		readonly Service _service;
		/// <summary>
		/// Flat index of every loaded folder by id, used for parent lookup and for setting
		/// expansion flags.
		/// </summary>
		readonly Dictionary<long, FolderRecord> _folders;

		internal LoadModelTree( Service service )
		{
			_response = new ResponseRecord();
			_folders = new Dictionary<long, FolderRecord>( );
			_service = service;
		}


		public ResponseRecord Response { get { return _response; } }


		public void Execute()
		{
			using (IConnection db = _service.OpenSolution())
			{
				LoadPackages(db);
				LoadExpandedPackages(db);
				LoadFolderRecords(db);
				DistributeFolders();
				LoadExpandedFolders(db);
				LoadSelectedNode(db);
				Response.Success = true;
			}
		}


		// Cargar los paquetes disponibles en la solución.
		void LoadPackages( IConnection db )
		{
			long tablePackage = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
			using (ICursor cPackage = db.CreateCursor(tablePackage, 0, 0))
			{
				// Fields 1 and 2 are the ones LoadPackage reads back, as id and name.
				cPackage.Specs.AddFieldRange(1, 2);
				cPackage.Open();
				while (cPackage.Next())
				{
					LoadPackage(cPackage);
				}
			}
		}


		// Incorporar la fila del cursor a la colección de paquetes 
		void LoadPackage( ICursor cursor )
		{
			long id;
			cursor.Read(1, out id);
			string name;
			cursor.Read(2, out name);
			var package = new PackageRecord
							{
								Id = id, 
								Name = name,
							};
			Response.Packages.Add(id, package);
		}


		// Carga en memoria la información de ubicación de las carpetas de la solución.
		void LoadFolderRecords(IConnection db)
		{
			long tableFolder = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Folder);
			using (ICursor cFolder = db.CreateCursor(tableFolder, 0, 0))
			{
				cFolder.Specs.AddField(1);
				// LoadFolder reads positions 1 to 4 as id, package id, parent folder id and name,
				// so the base field and the three fields added through this foreign-key view must
				// stay in this order.
				CursorView parent = cFolder.Specs.BaseView.AddForeignKey("pae_open_folder2", 1);
				parent.Fields.Add(3);
				parent.Fields.Add(4);
				parent.Fields.Add(5);
				cFolder.Open();
				while (cFolder.Next())
				{
					LoadFolder(cFolder);
				}
			}
		}


		// Asignar cada carpeta a su paquete o carpeta contenedora
		void DistributeFolders()
		{
			foreach (FolderRecord folder in _folders.Values)
			{
				IFolderContainer parent = GetContainer(folder);
				// Every folder's PackageId or ParentFolderId must resolve to a loaded record,
				// because a null container is dereferenced here.
				parent.Folders.Add(folder);
			}
		}


		private IFolderContainer GetContainer(FolderRecord folder)
		{
			// For example, folder 7 with PackageId 2 and no parent goes into Packages[2].Folders,
			// while folder 9 with ParentFolderId 7 goes into folder 7's Folders.
			if (folder.ParentFolderId == null)
			{
				// carpeta de alnivel de paquete
				PackageRecord package;
				if (Response.Packages.TryGetValue(folder.PackageId, out package))
				{
					return package;
				}
			}
			else
			{
				// carpetas contenidas en otras carpetas
				long parentFolderId = folder.ParentFolderId.Value;
				FolderRecord folderParent;
				if (_folders.TryGetValue(parentFolderId, out folderParent))
				{
					return folderParent;
				}
			}
			return null;
		}

		// Incorporar la fila del cursor a la colección de carpetas
		void LoadFolder(ICursor cursor)
		{
			long id;
			cursor.Read(1, out id);
			long packageId;
			cursor.Read(2, out packageId);
			long? parentFolderId;
			// Reading into a nullable value lets an empty parent column arrive as null, which
			// GetContainer treats as a top-level folder.
			cursor.Read(3, out parentFolderId);
			string name;
			cursor.Read(4, out name);
			var folder = new FolderRecord
							{
								Id = id, 
								Name = name,
								PackageId = packageId,
								ParentFolderId = parentFolderId,
							};
			// Add throws on a duplicate folder id.
			_folders.Add(id, folder);
		}

		// Cargar los paquetes expandidos
		void LoadExpandedPackages(IConnection db)
		{
			// Cargar valor
			string pre = UserPreference.GetPreferenceValue(_service.Node, db, UserPreferenceType.ExpandedPackages);
			// The preference is a comma-separated list of ids. For example, "3, 5,x,3" splits into
			// "3", " 5", "x" and "3", and yields the set {3, 5]. An empty string gives one empty
			// token that fails to parse, so nothing is expanded.
			string[] folderids = pre.Split(',');

			// Crear conjunto de identificadores
			var set = new HashSet<long>( );
			foreach (string text in folderids)
			{
				LoadExpandedId( set, text );
			}

			// Propagar la marca a todos los paquetes
			foreach (PackageRecord folder in Response.Packages.Values)
			{
				// Any package whose id is not in the set gets Expanded false.
				folder.Expanded = set.Contains( folder.Id );
			}

		}


		// Cargar las carpetas expandidas
		void LoadExpandedFolders(IConnection db)
		{
			// Cargar valor 
			string pre = UserPreference.GetPreferenceValue(_service.Node, db, UserPreferenceType.ExpandedFolders);
			string[] folderids = pre.Split(',');

			// Crear conjunto de identificadores
			var set = new HashSet<long>( );
			foreach (string text in folderids)
			{
				LoadExpandedId( set, text );
			}

			// Propagar la marca a todas las carpetas
			foreach (FolderRecord folder in _folders.Values)
			{
				// The flags are set on the same instances already placed in the tree, so this step
				// works after distribution.
				folder.Expanded = set.Contains( folder.Id );
			}

		}


		// Cargar un identificador expandido en el conjunto
		private static void LoadExpandedId( HashSet<long> set, string text )
		{
			long id;
			if (
				long.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out id) &&
				!set.Contains( id ))
			{
				set.Add( id );
			}
		}


		// Cargar el nodo seleccionado
		void LoadSelectedNode(IConnection db)
		{
			Response.SelectedKey =
				UserPreference.GetPreferenceValue(
						_service.Node,
						db,
						UserPreferenceType.SelectedNode);
		}


		/// <summary>
		/// Returns the same object as Response.
		/// </summary>
		public IResponse GetResponse()
		{
			return Response;
		}
	}
}
