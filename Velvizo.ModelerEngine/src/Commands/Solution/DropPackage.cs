/*
 * Deletes a single package row from the solution database, but only after checking inside the same
 * transaction that the package exists and that no object row still refers to it. Execute opens the
 * solution connection and a transaction, then runs ValidateRequest. On success it deletes the row
 * and commits; otherwise it records the validation message and rolls back. Callers set
 * Request.PackageId before Execute and read Success and UserErrorMessage from Response afterward.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented")]
    public sealed class DropPackage : ICommand
    {
        private readonly Service _service;
        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;

        internal DropPackage(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        public RequestInfo Request
        {
            get { return _request; }
        }

        public ResponseInfo Response
        {
            get { return _response; }
        }
        public void Execute()
        {                       
            // The validation reads and the delete run in one transaction that ends in Commit or
            // Rollback. If an exception escapes first, neither is called here and the transaction
            // is only disposed.
            using (IConnection conn = _service.OpenSolution())
            {
                using (ITransaction tx = conn.BeginTransaction())
                {
                    string errorMsg;
                    if (ValidateRequest(tx, out errorMsg))
                    {
                        ExecuteValidated(tx);
                        Response.Success = true;
                        tx.Commit();
                    }
                    else
                    {
                        Response.Success = false;
                        Response.UserErrorMessage = errorMsg;
                        tx.Rollback();
                    }
                }
            }
        }

        private bool ValidateRequest(ITransaction tx, out string errorMessage)
        {
            string packageName;
            // Existence is checked first because its out parameter supplies the package name used
            // in the not-empty message.
            if (!PackageExists(tx, Request.PackageId, out packageName))
            {
                errorMessage = "Pacote não encontrado";
                return false;
            }
            // A package that any object row still refers to is refused rather than deleted.
            if (!PackageEmpty(tx, Request.PackageId))
            {
                errorMessage =
                $"Não é possível apagar o pacote {packageName} porque ele ainda tem objetos nele.";
                return false;
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Requests fields 1 and 2 of the package table and filters field 1 on the id. The first
        /// matching row sets packageName from field 2 and returns true; with no match, packageName
        /// is null and the result is false.
        /// </summary>
        public bool PackageExists(ITransaction tx, long packageId, out string packageName)
        {
            const long packageTableId = 1001L;
            using (ICursor cur = tx.Parent.CreateCursor(packageTableId, 0, 1))
            {
                cur.Specs.AddFieldRange(1, 2);
                cur.Specs.AddEqualCondition(1, packageId);
                cur.Open();
                if (cur.Next())
                {
                    cur.Read(2, out packageName);
                    return true;
                }
                packageName = null;
                return false;
            }            
        }

        /// <summary>
        /// The package counts as empty when the cursor over the object table finds no row whose
        /// field 3 equals the package id. One match is enough to return false, and only field 1 is
        /// requested because no value is read.
        /// </summary>
        private bool PackageEmpty(ITransaction tx, long packageId)
        {
            const long objectTableId = 1002L;
            using (ICursor cur = tx.Parent.CreateCursor(
                objectTableId, 1, 1))
            {
                cur.Specs.AddField(1);
                cur.Specs.AddEqualCondition(
                    3, packageId);
                cur.Open();
                return !cur.Next();
            }
        }

        /// <summary>
        /// Runs only after ValidateRequest passes. It deletes the package row whose key field 1
        /// equals the package id, with the long converted to a Cell in the dictionary initializer.
        /// </summary>
        private void ExecuteValidated(ITransaction tx)
        {
            long packageTableId = SolutionDbBuilder.GetTableId(
                SolutionDbBuilder.TablesEnum.Package);
            ITable table = tx.GetTable(packageTableId);

            Dictionary<int, Extensibility.Operation.Cell> key =
                new Dictionary<int, Extensibility.Operation.Cell>
                {
                    { 1, Request.PackageId }
                };
            table.Editor.Delete(key);
        }

        public IResponse GetResponse()
        {
            return Response;
        }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented")]
        public class RequestInfo
        {
            public long PackageId { get; set; }
        }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented")]
        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
        }
    }

}
