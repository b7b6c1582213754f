/*
 * Creates a package row in table 1001, but only if the name is a valid identifier and no existing
 * row in that table already holds the same name in column 2. Execute runs validation and the
 * insert inside one transaction. It commits on both outcomes: on failure nothing has been written,
 * so only the error message is returned. On success Response carries the new record id as
 * PackageId.
 */
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Recursos;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
  public sealed class CreatePackage : ICommand
  {
    readonly Service _service;

    readonly RequestInfo _request = new RequestInfo();
    readonly ResponseInfo _response = new ResponseInfo();

    public RequestInfo Request { get { return _request; } }
    public ResponseInfo Response { get { return _response; } }

// Lifecycle

    internal CreatePackage( Service service )
    {
      _service = service;
    }

// Command Interface

    public void Execute()
    {
      using( var db = _service.OpenSolution() )
      using( var tx = db.BeginTransaction() )
      {
        if( ValidateRequest( db, out string errorMessage ) )
        {
          long packageId;
          // packageId is the record id produced by the insert into table 1001.
          ExecuteValidated( tx, out packageId );
          Response.Success = true;
          Response.PackageId = packageId;
        }
        else
        {
          Response.Success = false;
          Response.UserErrorMessage = errorMessage;
        }

        // The commit runs whether or not validation passed; when validation failed, the
        // transaction holds no writes.
        tx.Commit();
      }
    }

    /// <summary>
    /// The identifier format check runs first, so a malformed name never reaches the database
    /// lookup and its message wins.
    /// </summary>
    bool ValidateRequest( IConnection db, out string errorMessage )
    {
      // Valida la forma del nombre.
      if( !Identifiers.Validate( Request.Name, out errorMessage ) )
        return false;

      // Valida la disponibilidad del nombre
      if( !PackageNameAvailable( db, Request.Name ) )
      {
        // The name passed the format check but is already used by another package row.
        errorMessage = Textos.Error_20001;
        return false;
      }

      errorMessage = ""; // Ok
      return true;
    }

    /// <summary>
    /// Opens a cursor on table 1001 that reads field 1 only for rows whose column 2 equals the
    /// name. Finding any row means the name is taken. Whether "Pkg" and "pkg" count as equal
    /// depends on the database's comparison.
    /// </summary>
    public static bool PackageNameAvailable( IConnection db, string name )
    {
      long tableId = 1001;

      using( var crs = db.CreateCursor( tableId, 1, 1 ) )
      {
        crs.Specs.AddField( 1 );
        crs.Specs.AddEqualCondition( 2, name );

        crs.Open();

        if( crs.Next() ) // Si encontró una fila, no está disponible el nombre.
          return false;
        else
          return true;
      }
    }

    void ExecuteValidated( ITransaction tx, out long packageId )
    {
      long tableId = 1001;

      // Column 2 holds the name, 3 the description and 4 the creation time, taken from the
      // connection's current timestamp rather than the local clock.
      var cellsByKey = new System.Collections.Generic.Dictionary<int, Cell>
     {
       { 2, Request.Name },
       { 3, Request.Description },
       { 4, tx.Parent.GetCurrentTimeStamp() },
     };

      tx.GetTable( tableId ).Editor.Insert( cellsByKey, out packageId );
    }

    public IResponse GetResponse()
    {
      return Response;
    }

// Auxiliares

    public class RequestInfo
    {
      public string Name { get; set; }
      public string Description { get; set; }
    }

    public class ResponseInfo : IResponse
    {
      public long PackageId { get; set; }

      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
  }
}
