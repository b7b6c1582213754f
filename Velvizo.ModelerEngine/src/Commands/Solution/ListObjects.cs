/*
 * Lists the objects stored directly in a package or in a folder, returning one ResponseRow per
 * matching row of the Object table. Execute opens a solution connection, resets Results to a new
 * list, builds the cursor filter from Request in PrepareCursor, and calls ProcessRow for each row,
 * so rows are appended in cursor order. Success is set only after every row has been read.
 */
using System;
using System.Collections.Generic;
using Velvizo.ModelerEngine.Solution;
using Velvizo.Execution.Server.Front;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class ListObjects : Front.ICommand
    {
        readonly Front.Service _service;

        internal ListObjects(Front.Service service)
        {
            _service = service;
        }

        /// <summary>
        /// ListPackage starts at 1, so ListFolder is 2 and an unset ListType is 0.
        /// </summary>
        public enum ListObjectType
        {
            ListPackage = 1,
            ListFolder
        }

        public class RequestInfo
        {
            public ListObjectType ListType { get; set; }
            public long Id { get; set; }
        }
        readonly RequestInfo _requestInfo = new RequestInfo();

        public class ResponseInfo : Front.IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }

            public List<ResponseRow> Results { get; internal set; }
        }
        readonly ResponseInfo _responseInfo = new ResponseInfo();

        public RequestInfo Request
        {
            get { return _requestInfo; }
        }
        public ResponseInfo Response
        {
            get { return _responseInfo; }
        }

        public void Execute()
        {
            using (Database.Interfaces.IConnection c = _service.OpenSolution())
            {
                Execute(c);
                Response.Success = true;
            }
        }
        void Execute(Database.Interfaces.IConnection db)
        {
            // Results is replaced on every run, so executing the same command twice does not
            // accumulate rows from the earlier run.
            Response.Results=new List<ResponseRow>();
            var objId = ModelerEngine.Transport.SolutionDbBuilder.GetTableId(
                                ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.Object);
            using (Database.Interfaces.ICursor cursor =
                        db.CreateCursor(objId, 3, 0))
            {
                PrepareCursor(cursor);
                cursor.Open();
                while (cursor.Next())
                {
                    ProcessRow(cursor);
                }
            }
        }

        void PrepareCursor(Database.Interfaces.ICursor cursor)
        {
            // All fields from 1 to 8 are fetched, so the read positions in ProcessRow match the
            // field numbers directly.
            cursor.Specs.AddFieldRange(1, 8);
            // Any ListType other than ListFolder, including the default 0, takes the package
            // branch.
            if (Request.ListType==ListObjectType.ListFolder)
                cursor.Specs.AddEqualCondition(4,Request.Id);
            else
            {
                // For a package, field 3 must equal Id and field 4 must equal an empty Cell, so
                // objects placed in a folder of that package are left out; for a folder, only
                // field 4 is matched against Id.
                cursor.Specs.AddEqualCondition(3,Request.Id);
                cursor.Specs.AddEqualCondition(4, new Extensibility.Operation.Cell()); //not inside a folder
            }
        }
        void ProcessRow(Database.Interfaces.ICursor cursor)
        {
            long id;
            cursor.Read(1, out id);
            int type;
            cursor.Read(2, out type);
            string name;
            cursor.Read(5, out name);
            DateTime cr;
            cursor.Read(6, out cr);
            DateTime rec;
            cursor.Read(7, out rec);
            string desc;
            cursor.Read(8, out desc);
            // The stored integer is cast directly to UserObjectType; C# permits values with no
            // named member, so the row keeps whatever code is stored.
            var r = new ResponseRow
            {
                Id = id,
                ObjectType =  (UserObjectType)type,
                Name = name,
                Created = cr,
                Modified = rec,
                Description = desc
            };
            Response.Results.Add(r);
        }

        public class ResponseRow
        {
            public long Id { get; set; }
            public UserObjectType ObjectType { get; set; }
            public string Name { get; set; }
            public DateTime Created { get; set; }
            public DateTime Modified { get; set; }
            public string Description { get; set; }
        }



        public Front.IResponse GetResponse()
        {
            return Response;
        }
    }
}
