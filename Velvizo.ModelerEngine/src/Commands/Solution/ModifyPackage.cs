/*
 * Renames a package and rewrites its description, all inside one solution transaction. Execute
 * opens a connection and transaction, checks the requested name against the stored one, then takes
 * an object lock on the package and writes the record. It commits on success; otherwise it rolls
 * back and puts the user-facing message in Response. ValidateRequest has to run before
 * ModifyRecord, because it stores the previous name that decides whether the timestamp column is
 * written.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class ModifyPackage : ICommand
    {
        private readonly Service _service;
        /// <summary>
        /// Set by ValidateRequest and read by ModifyRecord, so it only holds a real value once
        /// validation has run.
        /// </summary>
        private string _previousName = null;

        internal ModifyPackage(Service service)
        {
            _service = service;
        }

        public RequestInfo Request { get; } = new RequestInfo();

        public ResponseInfo Response { get; } = new ResponseInfo();

        public void Execute()
        {
            using (IConnection db = _service.OpenSolution())
            using (ITransaction tx = db.BeginTransaction())
            {
                // Short-circuit evaluation means the lock and the write are tried only after
                // validation passes, and whichever step fails leaves its message in error.
                if (ValidateRequest(db, out string error) && 
                    ExecuteValidated(tx, out error))
                {
                    Response.Success = true;
                    tx.Commit();
                }
                else
                {
                    Response.Success = false;
                    Response.UserErrorMessage = error;
                    tx.Rollback();
                }
            } // Connection is automatically closed
        }

        private bool ValidateRequest(IConnection db, out string errorMessage)
        {
            PackageRecord record = PackageRecord.ReadFromSolution(db, Request.Id);
            _previousName = record.Name;
            return IsValidNameChange(db, _previousName, Request.Name, out errorMessage);
        }

        /// <summary>
        /// Checks run in this order: an unchanged name passes without any other check, then the
        /// name's form is checked, then whether it is already in use. For example, "A" to "A"
        /// returns true with an empty message even if "A" would fail Identifiers.IsValidName.
        /// </summary>
        internal static bool IsValidNameChange(IConnection db, string previous, string newName, out string errorMessage)
        {
            if (previous == newName)
            {
                errorMessage = ""; // ok -- nothing to change
                return true;
            }

            if (!Identifiers.IsValidName(newName))
            {
                errorMessage = Strings.PackageNameInvalid;
                return false;
            }

            if (!CreatePackage.PackageNameAvailable(db, newName))
            {
                errorMessage = Strings.PackageNameAlreadyUsed;
                return false;
            }

            errorMessage = ""; // ok
            return true;
        }

        private bool ExecuteValidated(ITransaction tx, out string error)
        {
            // The lock is disposed when this method returns, which is before Execute commits the
            // transaction.
            using (LockAccess access = _service.TryLock(DevObjectType.Package, Request.Id))
            {
                if (access.LockAcquired)
                {
                    ModifyRecord(tx);
                    error = "";
                    return true;
                }
                else
                {
                    // The lock's own error text is appended to the generic message.
                    error = Strings.CouldNotAcquireObjectLock + access.LockErrorMessage;
                    return false;
                }
            }
        }

        /// <summary>
        /// Cells are keyed by column number, and column 1 carries the package Id handed to Update
        /// together with the new name and description.
        /// </summary>
        private void ModifyRecord(ITransaction tx)
        {
            // Modify package record
            Dictionary<int, Cell> values = new Dictionary<int, Cell>
            {
                { 1, Request.Id          },
                { 2, Request.Name        },
                { 3, Request.Description }
            };

            // Update package timestamp if name is managed to change.
            if (_previousName != Request.Name)
            {
                // Column 4 is written only when the name actually changes, so renaming "Sales" to
                // "Sales" writes just three columns.
                values.Add(4, tx.Parent.GetCurrentTimeStamp());
            }

            long tableId = 1001;
            ITable table = tx.GetTable(tableId);
            table.Editor.Update(values);
        }

        public IResponse GetResponse() => Response;

        public class RequestInfo
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }
        }

        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; } = false;

            public string UserErrorMessage { get; set; }
        }
    }
}
