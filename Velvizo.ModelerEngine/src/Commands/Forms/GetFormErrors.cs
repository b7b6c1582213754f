/*
 * Compiles a stored form, optionally together with an unsaved editor buffer, and returns the
 * compiler messages for that form's parsed module. It only reads from the solution, so no
 * transaction is opened.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Forms
{
  public sealed class GetFormErrors : ICommand
  {
    private readonly Service _service;
    private FormRecord _record;

    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();

    public IResponse GetResponse()
    {
      return Response;
    }

    internal GetFormErrors(Service service)
    {
      _service = service;
    }

    public void Execute()
    {
      using (IConnection db = _service.OpenSolution())
      {
        _record = FormRecord.LoadFromSolution(db, Request.FormId);

        // The bridge is created with the database's current time stamp.
        var bridge = new CompilerBridge(db.GetCurrentTimeStamp());

        // When an unsaved buffer is given, it is added before the saved form id, so both are
        // registered before GetCompileMessages runs. Afterwards, messages are copied only from the
        // module parsed for the requested form id.
        if (Request.OptionalUnsavedBuffer != null)
          bridge.AddObject(Request.OptionalUnsavedBuffer);

        bridge.AddObject(_record.FormId);
        bridge.GetCompileMessages(db);

        CompileCommandHelper.CopyCompilerMessages(
          bridge.GetParsedModule(_record.FormId), Response.Messages
        );

        Response.Success = true;
      }
    }

    public class RequestInfo
    {
      public long FormId { get; set; }
      public FormCompileBuffer OptionalUnsavedBuffer { get; set; }
    }

    public class ResponseInfo : IResponse
    {
      public List<CompileErrorMessage> Messages { get; private set; }
        = new List<CompileErrorMessage>();
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }
  }
}
