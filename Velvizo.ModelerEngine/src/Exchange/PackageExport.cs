/*
 * Groups a package record with its exported objects, keyed by string, for serialization. The
 * KnownType attributes let the data contract serializer handle the concrete export classes stored
 * as IObjectExport values in Objects. Consolidate looks the package up by name in the target
 * solution. If it exists, its id is adopted and a modify is sent only when the description
 * differs; otherwise the package is created and the new id is stored. Consolidate handles only the
 * package record and does not walk Objects.
 */
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Exchange
{
	[Serializable]
	[DataContract]
	[KnownType ( typeof( FolderExport ) )]
	[KnownType ( typeof( DomainExport ) )]
	[KnownType ( typeof( TableExport ) )]
	[KnownType ( typeof( FormExport ) )]
	[KnownType ( typeof( ImageLibExport ) )]
	[KnownType ( typeof( ModuleExport ) )]
	[KnownType ( typeof( StyleExport ) )]
	sealed class
	PackageExport
	{
		public
		PackageExport ( PackageRecord record )
		{
			Objects = new Dictionary<string, IObjectExport> ();
			Package = record;
		}

		[DataMember]
		public PackageRecord
		Package
		{
			get;
			set;
		}

		[DataMember]
		public Dictionary<string, IObjectExport>
		Objects
		{
			get;
			private set;
		}

		public bool
		Consolidate ( ImportContext context, out string error )
		{
			PackageRecord record;
			if ( PackageRecord.TryReadFromSolution ( context.Db, Package.Name, out record ) )
			{
				// The target id is adopted first, so UpdatePackage sends the existing package's id
				// rather than the source one.
				Package.Id = record.Id;
				return UpdatePackageIfNeeded ( context.Service, out error, record );
			}
			else
			{
				return CreatePackage ( context.Service, out error );
			}
		}

		bool
		UpdatePackageIfNeeded ( Service service, out string error, PackageRecord record )
		{
			// The name already matched in the lookup, so the description is the only field
			// compared; when it is equal, no command is sent.
			if ( record.Description != Package.Description )
			{
				return UpdatePackage ( service, out error );
			}
			else
			{
				error = "";
				return true;
			}
		}

		bool
		CreatePackage ( Service service, out string error )
		{
			var cmd = service.CommandFactory.CreatePackage ();
			cmd.Request.Name = Package.Name;
			cmd.Request.Description = Package.Description;
			service.ExecuteDebug ( cmd );
			// The id is stored even when creation fails, and the caller must rely on the returned
			// flag.
			Package.Id = cmd.Response.PackageId;
			error = cmd.Response.UserErrorMessage;
			return cmd.Response.Success;
		}

		bool
		UpdatePackage ( Service service, out string error )
		{
			var cmd = service.CommandFactory.ModifyPackage ();
			cmd.Request.Description = Package.Description;
			cmd.Request.Name = Package.Name;
			cmd.Request.Id = Package.Id;
			service.ExecuteDebug ( cmd );
			error = cmd.Response.UserErrorMessage;
			return cmd.Response.Success;
		}
	}
}
