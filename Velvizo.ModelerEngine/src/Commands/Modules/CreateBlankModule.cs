/*
 * Creates an empty module in a single solution transaction. The request's object info is validated
 * first. An object record of the Module type is then saved, a Module table row pointing to it is
 * inserted, and the new object is compiled. The new object id is returned as ModuleId. If
 * validation fails, nothing is written, the transaction is rolled back and the validation message
 * goes back to the user.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Modules;

public sealed class CreateBlankModule : ICommand {
    private readonly Service _service;
    public RequestInfo Request { get; }
    public ResponseInfo Response { get; }

    public IResponse GetResponse() => Response;

    internal CreateBlankModule(Service service) {
        Request = new RequestInfo();
        Response = new ResponseInfo();
        _service = service;
    }

    /// <summary>
    /// Commit is reached only after every step in ExecuteValidated has returned, so the object row,
    /// the module row and the compile result are committed together.
    /// </summary>
    public void Execute() {
        using IConnection db = _service.OpenSolution();
        using ITransaction tx = db.BeginTransaction();
        if (ValidateRequest(db, out string? errorMessage)) {
            ExecuteValidated(tx);
            Response.Success = true;
            tx.Commit();
        } else {
            Response.Success = false;
            Response.UserErrorMessage = errorMessage;
            tx.Rollback();
        }
    }

    private bool ValidateRequest(IConnection db, out string? errorMessage) {
        if (!Request.ObjectInfo.Validate(db, out errorMessage)) {
            return false;
        }
        errorMessage = "";
        return true;
    }

    /// <summary>
    /// The object record must be created first, because its generated id is used by the module row,
    /// the compile call and the response.
    /// </summary>
    private void ExecuteValidated(ITransaction tx) {
        long id = CreateObjectRecord(tx);
        CreateModuleRecord(tx, id);
        CompilerBridge.CompileSingleNewObject(tx, id);
        Response.ModuleId = id;
    }

    private long CreateObjectRecord(ITransaction tx) {
        return Request.ObjectInfo.SaveAsNewRecord(tx, Velvizo.Execution.Server.Front.UserObjectType.Module);
    }

    private void CreateModuleRecord(ITransaction tx, long objectId) {
        // The cell keyed 1 holds the id of the object record that was just created, which links
        // the module row to that object.
        var row = new System.Collections.Generic.Dictionary<int, Extensibility.Operation.Cell> {
            { 1, objectId }
        };
        long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Module);
        long id = 0;
        tx.GetTable(tableId).Editor.Insert(row, out id);
    }

    public class RequestInfo {
        public ModelerEngine.Solution.CreateObjectRequest ObjectInfo { get; private set; }

        public RequestInfo() {
            ObjectInfo = new CreateObjectRequest();
        }
    }

    public class ResponseInfo : IResponse {
        public long ModuleId { get; set; }
        public bool Success { get; set; }
        public string UserErrorMessage { get; set; }
    }
}
