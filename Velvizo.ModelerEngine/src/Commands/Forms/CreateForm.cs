/*
 * Creates a new form inside one transaction. The request's object info is first validated against
 * the solution. If it passes, an object record of type Form is saved and a matching form record is
 * written under the same id. The new object is then compiled and the transaction committed. If
 * validation fails, the transaction is rolled back and the response carries Success false with the
 * validation message. The caller reads the new FormId from the response after Execute.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Forms
{
  public sealed class CreateForm : ICommand
  {
    private readonly Service _service;

    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();

    public IResponse GetResponse()
    {
      return Response;
    }

    internal CreateForm(Service service)
    {
      _service = service;
    }

    public void Execute()
    {
      // Both branches end the transaction explicitly with Commit or Rollback before the using
      // blocks dispose it and the connection.
      using (IConnection db = _service.OpenSolution())
      using (ITransaction tx = db.BeginTransaction())
      {
        if (ValidateRequest(db, out string errorMessage))
        {
          ExecuteValidated(tx);
          Response.Success = true;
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

    /// <summary>
    /// All checking is left to the request's object info. On success the out message is reset, so a
    /// passing request carries no leftover text from Validate.
    /// </summary>
    private bool ValidateRequest(IConnection db, out string errorMessage)
    {
      if (Request.ObjectInfo.Validate(db, out errorMessage) == false)
        return false;

      errorMessage = "";
      return true;
    }

    /// <summary>
    /// Order matters here. The object record supplies the id that both the form record and the
    /// compile step use. Compilation runs only after both rows exist, inside the same transaction.
    /// </summary>
    private void ExecuteValidated(ITransaction tx)
    {
      long objectId = CreateObjectRecord(tx);

      CreateFormRecord(tx, objectId);
      CompilerBridge.CompileSingleNewObject(tx, objectId);

      Response.FormId = objectId;
    }

    private long CreateObjectRecord(ITransaction tx)
    {
      return Request.ObjectInfo.SaveAsNewRecord(tx, UserObjectType.Form);
    }

    private void CreateFormRecord(ITransaction tx, long objectId)
    {
      // A fresh form starts with the default body markup and with empty source, title and favicon.
      FormRecord record = new FormRecord
      {
        FormId = objectId,
        BodyOuterHtml = FormRecord.DefaultBodyOuterHtml,
        SourceCode = "",
        Title = "",
        Favicon = "",
      };

      record.SaveNewRecord(tx);
    }

    public class RequestInfo
    {
      public CreateObjectRequest ObjectInfo { get; private set; } = new CreateObjectRequest();
    }

    public class ResponseInfo : IResponse
    {
      public long FormId { get; internal set; }
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
  }
}
