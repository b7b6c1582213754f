using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Forms
{
    /// <summary>
    /// Load the form contents 
    /// </summary>
    public sealed class LoadForm : ICommand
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
        internal LoadForm(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        /// <summary>
        /// Loads the form record and its styles, then sets Success to true.
        /// </summary>
        public void Execute()
        {
            using (IConnection c = _service.OpenSolution())
            {
                // The cursor is opened and read on the same connection, so the record and its
                // styles come from one session.
                Response.Record = FormRecord.LoadFromSolution(c, Request.FormId);
                // Styles are appended to the existing Response.Styles list. Running Execute twice
                // on one instance would list each style twice.
                LoadStyles(c);
                this.Response.Success = true;
            }
        }

        private void LoadStyles(IConnection db)
        {
            LoadStyles(db, this.Request.FormId, this.Response.Styles);
        }
        /// <summary>
        /// Fills list with every FormStyle row whose first field equals formId. An unknown form
        /// leaves the list unchanged rather than failing. Rows are added in the order the cursor
        /// returns them, and each keeps its stored Position.
        /// </summary>
        internal static void LoadStyles(IConnection db, long formId, List<FormStyleRecord> list)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FormStyle);
            using (var cursor = db.CreateCursor(tableId, 0, 0))
            {
                // The filter and the joined fields must be registered before the cursor is opened,
                // because Open happens at the end of the preparation chain.
                PrepareCursor(formId, cursor);
                while (cursor.Next())
                {
                    ProcessStyleRow(formId, list, cursor);
                }
            }
        }
        private static void PrepareCursor(long formId, ICursor cursor)
        {
            // Fields 1 to 3 of FormStyle become cursor columns 1 to 3, which ProcessStyleRow reads
            // as form id, position and style id.
            cursor.Specs.AddFieldRange(1, 3);
            cursor.Specs.AddEqualCondition(1, (Cell)formId);
            // Joins each FormStyle row to its style through field 2, so the style's own fields can
            // be read in the same pass.
            CursorView fkStyleObject = cursor.Specs.BaseView.AddForeignKey("StyleObject", 2).AddForeignKey("Id", 1);
            PrepareForeignKeyStyleObject(cursor, fkStyleObject);
        }
        private static void PrepareForeignKeyStyleObject(ICursor cursor, CursorView fkStyleObject)
        {
            // These two style fields become cursor columns 4 and 5 because they are added right
            // after the three base fields. Changing the order here shifts every Read index in
            // ProcessStyleRow.
            fkStyleObject.Fields.Add(3);
            fkStyleObject.Fields.Add(5);
            // The package field joined here becomes cursor column 6. The cursor is opened only
            // after all joined fields are declared.
            fkStyleObject.AddForeignKey("StylePackageObject/Id", 1).Fields.Add(2);
            cursor.Open();
        }
        private static void ProcessStyleRow(long formId, List<FormStyleRecord> list, ICursor cursor)
        {
            // Read indexes are cursor column positions in the order the fields were added, not
            // table field numbers.
            int position;
            cursor.Read(2, out position);
            long styleId;
            cursor.Read(3, out styleId);
            long stylePackageId;
            cursor.Read(4, out stylePackageId);
            string styleName;
            cursor.Read(5, out styleName);
            string stylePackageName;
            cursor.Read(6, out stylePackageName);
            list.Add(new FormStyleRecord()
            {
                FormId = formId,
                Position = position,
                StyleId = styleId,
                StyleName = styleName,
                StylePackageId = stylePackageId,
                StylePackageName = stylePackageName
            });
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
            public long FormId { get; set; }
        }
        #endregion
        #region ResponseInfo
        /// <summary>
        /// Command execution result.
        /// </summary>
        public class ResponseInfo : IResponse
        {
            /// <summary>
            /// It is filled with information about the form. 
            /// If the Success property has a value of false, this value is undefined.
            /// </summary>
            public FormRecord Record { get; set; }
            /// <summary>
            /// It is filled with styles for the form, in the order they are applied (cascaded order, last is more specific). 
            /// If the Success property has a value of false, this value is undefined.
            /// </summary>
            public List<FormStyleRecord> Styles { get; private set; }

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
                Styles = new List<FormStyleRecord>();
            }
        }
        #endregion
    }
}
