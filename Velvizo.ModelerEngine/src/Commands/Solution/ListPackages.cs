/*
 * Reads the package table of the solution through a cursor and returns each row's id, name and
 * description as a PackageInfo in Response.Packages. Execute opens a solution connection and scans
 * the table in ExecuteValidated. ProcessRow turns each row into a record. Success is set once the
 * scan ends, and the using block disposes the connection either way.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class ListPackages : ICommand
	{
		readonly Service _service;
		readonly RequestInfo _request;
		readonly ResponseInfo _response;

		public RequestInfo Request { get { return _request; } }
		public ResponseInfo Response { get { return _response; } }

		public IResponse GetResponse()
		{
			return Response;
		}


		internal ListPackages( Service service )
		{
			_request = new RequestInfo( );
			_response = new ResponseInfo( );
			_service = service;
		}


		public void Execute()
		{
			using( IConnection c = _service.OpenSolution( ) )
			{
				ExecuteValidated( c );
				// This is reached only if the scan returns without throwing, so an exception
				// leaves Success false.
				Response.Success = true;
			}
		}


		void ExecuteValidated( IConnection db )
		{
			long tablePackage = SolutionDbBuilder.GetTableId( SolutionDbBuilder.TablesEnum.Package );
			using( ICursor cursor = db.CreateCursor( tablePackage, 1, 0 ) )
			{
				// ProcessRow reads positions 1, 2 and 3, so this range must keep covering all
				// three.
				cursor.Specs.AddFieldRange( 1, 3 ); // package_id - description
				cursor.Open( );
				while( cursor.Next( ) )
				{
					ProcessRow( cursor );
				}
			}
		}


		void ProcessRow( ICursor cursor )
		{
			int id;
			cursor.Read( 1, out id );
			string name;
			cursor.Read( 2, out name );
			string description;
			cursor.Read( 3, out description );
			var info =
				new PackageInfo
				{
					Id = id,
					Name = name,
					Description = description,
				};
			// Rows are appended in cursor order, and this command never clears the list, so a
			// second Execute on the same instance appends the rows again.
			Response.Packages.Add( info );
		}


		public class RequestInfo
		{
		}


		public class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
			public List<PackageInfo> Packages { get; internal set; }

			public ResponseInfo( )
			{
				Packages = new List<PackageInfo>( );
			}
		}


		public class PackageInfo
		{
			public int Id { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }

			/// <summary>
			/// Only Name is shown, not Id or Description.
			/// </summary>
			public override string ToString()
			{
				return Name;
			}
		}
	}
}
