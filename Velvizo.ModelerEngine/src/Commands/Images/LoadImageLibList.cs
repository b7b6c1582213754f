/*
 * Reads the rows of the image library table and returns, for each row, the library's id and name
 * with its package's id and name. Execute resolves the table id, opens a solution connection and a
 * cursor on that table, and lets SetCursorSpecs choose the fields. It then calls ProcessRow for
 * each row the cursor yields, and each call appends one ResultRow to Response.Results. RequestInfo
 * carries no inputs. The read positions in ProcessRow depend on the order in which SetCursorSpecs
 * adds fields, so the two methods must be changed together.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Images
{
    public sealed class LoadImageLibList : ICommand
    {
        private readonly Service _service;

        #region Inputs first.

        private readonly RequestInfo _request;

        public RequestInfo Request => _request;

        public sealed class RequestInfo
        {

        }

        #endregion
        #region Then outputs.

        private readonly ResponseInfo _response;

        public ResponseInfo Response => _response;

        public sealed class ResponseInfo : IResponse
        {
            /// <summary>
            /// Created empty in the constructor and never replaced, because its setter is private.
            /// Each Execute appends to the rows already there.
            /// </summary>
            private List<ResultRow> _results;

            public List<ResultRow> Results
            {
                get => _results;
                private set => _results = value;
            }

            private bool _success;

            public bool Success
            {
                get => _success;
                set => _success = value;
            }

            private string _userErrorMessage;

            public string UserErrorMessage
            {
                get => _userErrorMessage;
                set => _userErrorMessage = value;
            }

            public ResponseInfo()
            {
                _results = new List<ResultRow>();
            }
        }

        public sealed class ResultRow
        {
            private long _imageLibId;

            public long ImageLibId
            {
                get => _imageLibId;
                set => _imageLibId = value;
            }

            private string _imageLibName;

            public string ImageLibName
            {
                get => _imageLibName;
                set => _imageLibName = value;
            }

            private long _packageId;

            public long PackageId
            {
                get => _packageId;
                set => _packageId = value;
            }

            private string _packageName;

            public string PackageName
            {
                get => _packageName;
                set => _packageName = value;
            }
        }

        #endregion
        #region Methods.

        public IResponse GetResponse() => Response;

        internal LoadImageLibList(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        public void Execute()
        {
            // The table id is resolved before any connection is opened.
            var Tid = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageLib);
            using (var c = _service.OpenSolution())
            {
                using (var d = c.CreateCursor(Tid, 0, 0))
                {
                    // Field specs are set before Open, so the opened cursor reads the chosen
                    // fields.
                    SetCursorSpecs(d);
                    d.Open();
                    while (d.Next())
                    {
                        ProcessRow(d);
                    }
                }
            }
            // Success is set only after both using blocks close without throwing; an exception
            // while reading leaves it unset.
            Response.Success = true;
        }

        /// <summary>
        /// Reads positions 1 to 4 in the order SetCursorSpecs added them: base field 1, then fields
        /// 3 and 5 of PF, then field 2 of the nested key.
        /// </summary>
        private void ProcessRow(ICursor cursor)
        {
            long IMAGELIBID = default;
            cursor.Read(1, out IMAGELIBID);
            long PACKAGEID = default;
            cursor.Read(2, out PACKAGEID);
            string IMAGELIBNAME = default;
            cursor.Read(3, out IMAGELIBNAME);
            string NAME = default;
            cursor.Read(4, out NAME);
            // Position 1 goes to ImageLibId, 2 to PackageId, 3 to ImageLibName and 4 to
            // PackageName.
            Response.Results.Add(new ResultRow
            {
                ImageLibId = IMAGELIBID,
                ImageLibName = IMAGELIBNAME,
                PackageId = PACKAGEID,
                PackageName = NAME
            });
        }

        /// <summary>
        /// Adds exactly four fields, which become read positions 1 to 4 in the order they are added
        /// here.
        /// </summary>
        private static void SetCursorSpecs(ICursor cursor)
        {
            cursor.Specs.AddField(1);
            // PF is a view (alias "496") joined through foreign key 1; fields added to it and to its nested
            // key follow field 1 in the read order.
            CursorView PF = cursor.Specs.BaseView.AddForeignKey("496", 1);
            PF.Fields.Add(3); /* Name */
            PF.Fields.Add(5);
            // A second foreign key (alias "512", key 1) is chained from PF, and its field 2
            // becomes read position 4.
            PF.AddForeignKey("512", 1).Fields.Add(2); /* package name. */
        }

        #endregion
    }
}
