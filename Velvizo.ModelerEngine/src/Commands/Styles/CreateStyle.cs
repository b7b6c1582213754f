/*
 * Creates a style as two linked rows inside one transaction: first a generic object record typed
 * as a style, then a style-table row that points back at it, and finally a compile of that new
 * object. Execute drives the flow. It opens the solution and a transaction, then validates the
 * request's object data. On success it runs the inserts and commits; otherwise it rolls back and
 * reports the validation message. Callers fill Request.ObjectInfo before calling Execute and read
 * the outcome from Response or GetResponse.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Modules;
using Velvizo.Execution.Server.Front;

namespace Velvizo.ModelerEngine.Commands.Styles
{
    /// <summary>Creates a new style in a solution.</summary>
    public sealed class CreateStyle : ICommand
    {
        private readonly Service _service;

        public RequestInfo Request { get; } = new RequestInfo();
        public ResponseInfo Response { get; } = new ResponseInfo();

        public IResponse GetResponse()
        {
            return Response;
        }

        internal CreateStyle(Service service)
        {
            _service = service;
        }

        public void Execute()
        {
            using (var db = _service.OpenSolution())
            using (var tx = db.BeginTransaction())
            {
                // Validation runs before any insert, so a rejected request only has an empty
                // transaction to roll back.
                if (ValidateRequest(db, out var errorMessage))
                {
                    ExecuteValidated(tx);
                    Response.Success = true;
                    // Commit comes after the object row, style row and compile step, so all three
                    // are kept or dropped together.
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

        private bool ValidateRequest(IConnection db, out string errorMessage)
        {
            // Validate must assign errorMessage as an out parameter, so on failure its message
            // goes straight to the caller.
            if (!Request.ObjectInfo.Validate(db, out errorMessage))
            {
                return false;
            }

            errorMessage = "";
            return true;
        }

        private void ExecuteValidated(ITransaction tx)
        {
            // The object row is written first because its generated id is the key stored in the
            // style row and returned as StyleId.
            var objectId = CreateObjectRecord(tx);
            CreateStyleRecord(tx, objectId);

            // Compilation runs inside the same transaction, after both rows exist.
            CompilerBridge.CompileSingleNewObject(tx, objectId);

            Response.StyleId = objectId;
        }

        private long CreateObjectRecord(ITransaction tx)
        {
            return Request.ObjectInfo.SaveAsNewRecord(tx, UserObjectType.Style);
        }

        private void CreateStyleRecord(ITransaction tx, long objectId)
        {
            // The owning object id is the only field written to the style row, and the initializer
            // needs an implicit conversion from long to Cell.
            var fieldSet = new Dictionary<int, Velvizo.Extensibility.Operation.Cell>
            {
                { SolutionDbBuilder.StyleFields.ObjectId, objectId },
            };

            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Style);
            long insertedId = 0;
            tx.GetTable(tableId).Editor.Insert(fieldSet, out insertedId);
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
            public long StyleId { get; set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
        }
    }
}
