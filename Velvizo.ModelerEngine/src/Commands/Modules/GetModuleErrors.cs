/*
 * Collects compiler messages for one module. A fresh CompileCommandHelper is built on each Execute
 * around the response's message list, so any messages it produces go straight into the response.
 * The helper checks the module id against the solution, then gathers messages, taking into account
 * any unsaved buffer the caller supplied.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;

namespace Velvizo.ModelerEngine.Commands.Modules;

public sealed class GetModuleErrors : ICommand {
    private readonly Service _service;
    private CompileCommandHelper _helper;
    public RequestInfo Request { get; }
    public ResponseInfo Response { get; }

    public IResponse GetResponse() => Response;

    internal GetModuleErrors(Service service) {
        Request = new RequestInfo();
        Response = new ResponseInfo();
        _service = service;
    }

    public void Execute() {
        // The helper is built here rather than in the constructor so that it sees the ModuleId set
        // on Request after construction.
        _helper = new CompileCommandHelper(Request.ModuleId, Response.Messages);

        using IConnection db = _service.OpenSolution();
        ModuleRecord record = _helper.ValidateRequest(db);
        _helper.GetCompilerMessages(
            db, BuildUnsaved(), 
            record.Id);
        Response.Success = true;

    }

    /// <summary>
    /// Returns an empty list when no unsaved buffer was given, and otherwise a list holding only
    /// that one buffer.
    /// </summary>
    private List<ModuleCompileBuffer> BuildUnsaved() {
        var unsaved = new List<ModuleCompileBuffer>();
        if (Request.OptionalUnsavedBufer != null) {
            unsaved.Add(Request.OptionalUnsavedBufer);
        }


        return unsaved;
    }


    public class RequestInfo {
        public long ModuleId { get; set; }
        public ModuleCompileBuffer OptionalUnsavedBufer { get; set; }
    }

    public class ResponseInfo : IResponse {
        public List<CompileErrorMessage> Messages { get; private set; }
        public bool Success { get; set; }
        public string UserErrorMessage { get; set; }

        public ResponseInfo() {
            Messages = new List<CompileErrorMessage>();
        }
    }
}
