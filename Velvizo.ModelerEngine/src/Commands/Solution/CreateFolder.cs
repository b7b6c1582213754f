/*
 * Creates a folder object in the solution database within a single transaction. The shared object
 * request is validated first. If it passes, a generic object record is written, then a Folder
 * table row keyed by the new object id, and that id is reported back. If validation fails, the
 * transaction is rolled back and the user message is returned instead. Callers fill Request before
 * calling Execute and read Response afterwards.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
  public sealed class CreateFolder : ICommand
  {
    readonly Service _service;

    readonly RequestInfo _request = new RequestInfo();
    readonly ResponseInfo _response = new ResponseInfo();

    internal CreateFolder( Service service )
    {
      _service = service;
    }

    public RequestInfo Request { get { return _request; } }
    public ResponseInfo Response { get { return _response; } }

    public void Execute()
    {
      using( var db = _service.OpenSolution() )
      using( var tx = db.BeginTransaction() )
      {
        // Validation reads through the connection while the transaction is already open, so the
        // check and the inserts happen inside the same transaction scope.
        if( ValidateRequest( db, out string errorMessage ) )
        {
          ExecuteValidated( tx );
          Response.Success = true;
          // Commit comes after Response is filled, so a commit failure throws out of Execute even
          // though Success was already set to true.
          tx.Commit();
        }
        else
        {
          Response.Success = false;
          Response.UserErrorMessage = errorMessage;
          tx.Rollback();
        }
      }
    }

    bool ValidateRequest( IConnection db, out string errorMessage )
    {
      return Request.ObjectInfo.Validate( db, out errorMessage );
    }

    void ExecuteValidated( ITransaction tx )
    {
      // The id returned by the generic object insert becomes the key of the folder row and the id
      // reported to the caller.
      long newFolderId = Request.ObjectInfo.SaveAsNewRecord( tx, UserObjectType.Folder );
      SaveFolderRecord( tx, newFolderId );
      Response.ObjectId = newFolderId;
    }

    void SaveFolderRecord( ITransaction tx, long objectId )
    {
      long tableId = SolutionDbBuilder.GetTableId( SolutionDbBuilder.TablesEnum.Folder );

      var cellsByKey = new System.Collections.Generic.Dictionary<int, Extensibility.Operation.Cell>
     {
       { 1, objectId }, // Object_Id
     };

      long recordId;
      // The folder table's own record id is not needed, so it is discarded.
      tx.GetTable( tableId ).Editor.Insert( cellsByKey, out recordId );
    }

    public IResponse GetResponse()
    {
      return Response;
    }

    public class RequestInfo
    {
      public CreateObjectRequest ObjectInfo { get; private set; }

      public RequestInfo()
      {
        ObjectInfo = new CreateObjectRequest();
      }
    }

    public class ResponseInfo : IResponse
    {
      public long ObjectId { get; set; }

      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
  }
}
