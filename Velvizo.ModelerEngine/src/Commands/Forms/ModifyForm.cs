using System;
using System.Collections.Generic;
using Velvizo.ModelerEngine.Solution;
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Modules;

namespace Velvizo.ModelerEngine.Commands.Forms
{
    /// <summary>
    /// Modifies and existing form contents 
    /// </summary>
    public sealed class ModifyForm : ICommand
    {
        private readonly Service _service;
        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;

        /// <summary>
        /// Input data for the command.
        /// </summary>
        public RequestInfo Request
        {
            get { return _request; }
        }
        /// <summary>
        /// Output returned by the command.
        /// </summary>
        public ResponseInfo Response
        {
            get { return _response; }
        }

        /// <summary>
        /// Never returns null.
        /// </summary>
        public IResponse GetResponse()
        {
            return Response;
        }
        internal ModifyForm(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        /// <summary>
        /// If successful, the presentation file will be updated with 
        /// stylesheets and the changes will be persisted.
        /// No changes are made when results are successful false.
        /// </summary>
        public void Execute()
        {
            // Validation and all writes share one transaction, so a failed check leaves no partial
            // changes behind.
            using (IConnection c = _service.OpenSolution())
            {
                using (ITransaction tx = c.BeginTransaction())
                {
                    string errorMessage;
                    // The check runs inside the transaction, so the existence tests see the same
                    // data the writes will change.
                    if (ValidateRequest(c, out errorMessage))
                    {
                        ExecuteValidated(tx);
                        // Success is set before Commit. Compiler messages do not clear it, so a
                        // form with semantic errors is still saved and reported as successful.
                        this.Response.Success = true;
                        tx.Commit();
                    }
                    else
                    {
                        this.Response.Success = false;
                        this.Response.UserErrorMessage = errorMessage;
                        tx.Rollback();
                    }
                }
            }
        }

        private bool ValidateRequest(IConnection db, out string errorMessage)
        {
            // The && short-circuits, so errorMessage holds the message from the first failing
            // check. Later checks are skipped.
            return ValidateObjectInfo(db, out errorMessage) &&
                FormExists(db, this.Request.ObjectInfo.Id, out errorMessage) &&
                StylesExist(db, out errorMessage);
        }
        private bool ValidateObjectInfo(IConnection db, out string errorMessage)
        {
            errorMessage = "";
            // When SkipObjectInfo is true, Validate is not called and errorMessage stays empty.
            return Request.SkipObjectInfo || Request.ObjectInfo.Validate(db, out errorMessage);
        }
        /// <summary>
        /// Determines whether a form with the given id exists.
        /// </summary>
        public static bool FormExists(IConnection db, long formId, out string errorMessage)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Form);
            // Only the existence of a matching row matters, so just the key field is fetched.
            using (var cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddField(1);
                cursor.Specs.AddEqualCondition(1, (Cell)formId);
                cursor.Open();
                if (cursor.Next())
                {
                    errorMessage = "";
                    return true;
                }
                else
                {
                    errorMessage = "Form does not exist";
                    return false;
                }
            }
        }
        private bool StylesExist(IConnection db, out string errorMessage)
        {
            // An empty Styles list passes this check, and the save step then removes every style
            // from the form. Each entry is looked up separately, so repeated ids are checked more
            // than once.
            foreach (var styleId in this.Request.Styles)
            {
                if (!StyleExists(db, styleId, out errorMessage)) return false;
            }
            errorMessage = "";
            return true;
        }
        private bool StyleExists(IConnection db, long styleId, out string errorMessage)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Style);
            using (var cursor = db.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddField(1);
                cursor.Specs.AddEqualCondition(1, (Cell)styleId);
                cursor.Open();
                if (cursor.Next())
                {
                    errorMessage = "";
                    return true;
                }
                else
                {
                    errorMessage = "Style does not exist";
                    return false;
                }
            }
        }
        private void ExecuteValidated(ITransaction tx)
        {
            // ObjectInfo is saved only when it was validated here, matching the skip in
            // ValidateObjectInfo.
            if (!Request.SkipObjectInfo)
            {
                Request.ObjectInfo.SaveObjectRecord(tx);
            }
            // The form, its styles and compilation are written in this order within the same
            // transaction. Compilation runs last so it reads the saved source and style list.
            SaveFormRecord(tx);
            SaveStyles(tx);
            CompileForm(tx);
        }
        private void SaveFormRecord(ITransaction tx)
        {
            var formRecord = new FormRecord()
            {
                FormId = this.Request.ObjectInfo.Id,
                SourceCode = this.Request.Code,
                BodyOuterHtml = TrimBodyHtml(this.Request.BodyOuterHtml),
                Main = this.Request.Main,
                Title = this.Request.Title,
                Favicon = this.Request.Favicon
            };
            formRecord.SaveUpdateRecord(tx);
        }
        private string TrimBodyHtml(string original)
        {
            int startAt = original.IndexOf("<body");
            int endAt = original.LastIndexOf("</body>");
            string result = original;
            if (startAt > -1 && endAt > 1)
            {
                result = original.Substring(startAt, endAt - startAt + "</body>".Length);
            }
            return result;
        }

        private void SaveStyles(ITransaction tx)
        {
            // All existing rows for the form are removed before inserting, so the stored list
            // matches Request.Styles exactly and old positions do not linger.
            DeletePreviousStyles(tx);
            SaveNewStyles(tx);
        }
        private void DeletePreviousStyles(ITransaction tx)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FormStyle);
            var keys = new Dictionary<int, Cell>();
            // Field 1 is the form id, so this deletes every style row belonging to the form.
            keys[1] = (Cell)this.Request.ObjectInfo.Id;
            tx.GetTable(tableId).Editor.Delete(keys);
        }
        private void SaveNewStyles(ITransaction tx)
        {
            // Positions are 1-based and follow list order. For example, styles [40, 12, 40] are
            // stored as positions 1, 2 and 3, and the repeated id gets two rows.
            int position = 0;
            foreach (var styleId in this.Request.Styles)
            {
                position++;
                SaveStyle(tx, position, styleId);
            }
        }
        private void SaveStyle(ITransaction tx, int index, long styleId)
        {
            long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FormStyle);
            var values = new Dictionary<int, Cell>();
            // Field numbers match the FormStyle layout that LoadForm reads: 1 is the form, 2 is
            // the position and 3 is the style.
            values[1] = (Cell)this.Request.ObjectInfo.Id;
            values[2] = (Cell)index;
            values[3] = (Cell)styleId;
            long recordId;
            tx.GetTable(tableId).Editor.Insert(values, out recordId);
        }
        private void CompileForm(ITransaction tx)
        {
            // The compiler is stamped with the connection's current time and only compiles this
            // form's object.
            var compiler = new CompilerBridge(tx.Parent.GetCurrentTimeStamp());
            compiler.AddObject(this.Request.ObjectInfo.Id);
            compiler.Compile(tx);
            // Only messages for this form's parsed module are copied to the response.
            CompileCommandHelper.CopyCompilerMessages(compiler.GetParsedModule(this.Request.ObjectInfo.Id), this.Response.Messages);
        }

        #region RequestInfo
        /// <summary>
        /// Command request information.
        /// </summary>
        public class RequestInfo
        {
            /// <summary>
            /// This property is required.
            /// </summary>
            public UpdateObjectRequest ObjectInfo { get; private set; }
            /// <summary>
            /// Before executing, it determines wether the call should first validate the ObjectInfo.
            /// Use true when a previous call already validated the object, 
            /// in order to save resources. When true, it is not validated again.
            /// </summary>
            public bool SkipObjectInfo { get; set; }
            /// <summary>
            /// This property is required.
            /// </summary>
            public string BodyOuterHtml { get; set; }
            /// <summary>
            /// This property is required.
            /// </summary>
            public string Code { get; set; }
            /// <summary>
            /// False when the form is a page; true when the form is a layout. 
            /// <para>This affects the json section of the presentation layer to which the form compiles.</para>
            /// </summary>
            public bool Main { get; set; }
            /// <summary>
            /// This property is required.
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Base 64 encoded image for favicon. This property is required.
            /// </summary>
            public string Favicon { get; set; }
            /// <summary>
            /// Each local style required by the form has to be identified by unique ID.
            /// Styles are cascaded, first the style with lowest position, etc...
            /// </summary>
            public List<long> Styles { get; set; }

            /// <summary>
            /// Default constructor.
            /// </summary>
            public RequestInfo()
            {
                ObjectInfo = new UpdateObjectRequest();
                Styles = new List<long>();
            }
        }
        #endregion
        #region ResponseInfo
        /// <summary>
        /// Command execution result.
        /// </summary>
        public class ResponseInfo : IResponse
        {
            /// <summary>
            /// When some semantic error exists, this property will hold a list of the semantic compilation errors. 
            /// </summary>
            public List<CompileErrorMessage> Messages { get; private set; }

            /// <summary>
            /// True on successful execution; otherwise false.
            /// </summary>
            public bool Success { get; set; }
            /// <summary>
            /// When an error is not the fault of the application user,
            /// but that of an administrator that configured the functionality of the application,
            /// the property contains an error message pertinent to the application user.
            /// </summary>
            public string UserErrorMessage { get; set; }

            /// <summary>
            /// Default constructor.
            /// </summary>
            public ResponseInfo()
            {
                Messages = new List<CompileErrorMessage>();
            }
        }
        #endregion
    }
}
