/*
 * Looks up one object record by id in the solution database and returns its name, description,
 * owning package id and package name. Execute opens a solution connection, runs a single cursor
 * query through the static GetObjectData, copies its out values into Response and only then marks
 * Success, so an exception while reading leaves Success at its default false. GetObjectData is
 * public and static, so code that already holds a connection can reuse the lookup without building
 * a command. The shorter overload drops the description.
 */
using System;
using System.Linq;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class GetObjectNames: Front.ICommand
    {
        public class RequestInfo
        {
            public long ObjectId { get; set; }
        }
        /// <summary>
        /// Request and Response are created once per command instance and exposed read-only, so
        /// callers fill Request before Execute and read Response afterwards.
        /// </summary>
        readonly RequestInfo _requestInfo = new RequestInfo();

        public class ResponseInfo : Front.IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
            public string ObjectName { get; set; }
            public long PackageId { get; set; }
            public string PackageName { get; set; }
            public string Description { get; set; }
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

        public Front.IResponse GetResponse()
        {
            return Response;
        }

        internal GetObjectNames(Front.Service service)
        {
            _service = service;
        }
        readonly Front.Service _service;

        public void Execute()
        {
            using (var c = _service.OpenSolution())
            {
                Execute(c);
                Response.Success = true;
            }
        }
        void Execute(Database.Interfaces.IConnection db)
        {
            string name;
            long packageId;
            string packageName;
            string description;
            GetObjectData(db, Request.ObjectId,
                          out name, out packageId, out packageName, out description);
            Response.ObjectName=name;
            Response.PackageId=packageId;
            Response.PackageName=packageName;
            Response.Description=description;
        }
        public static void GetObjectData(Database.Interfaces.IConnection db,
                                   long objectId,
                                   out string objectName, 
                                   out long packageId,
                                   out string packageName,
                                   out string description)
        {
            var objId = ModelerEngine.Transport.SolutionDbBuilder.GetTableId(
                           ModelerEngine.Transport.SolutionDbBuilder.TablesEnum.Object);
            using (Database.Interfaces.ICursor cursor =
                    db.CreateCursor(objId, 0, 1))
            {
                // Read positions follow the order in which fields are added: field 3 is read at
                // position 1 as packageId, field 5 at position 2 as objectName, and field 8 at
                // position 3 as description.
                cursor.Specs.AddField(3);
                cursor.Specs.AddField(5);
                cursor.Specs.AddField(8);
                // Joins through foreign key 1 (alias "512") to fetch field 2 of the joined table, read at
                // position 4 as the package name.
                cursor.Specs.BaseView.AddForeignKey("512", 1).AddField(2);
                // first 3 fields in Object
                cursor.Specs.AddEqualCondition(1, objectId);
                cursor.Open();
                // first 3 fields are in Object table
                Common.CommonTools.CursorNextRequired(cursor,
                                                Resources.ErrorMessages.ObjectNotFound, objectId);
                cursor.Read(1, out packageId);
                cursor.Read(2, out objectName);
                cursor.Read(3, out description);
                cursor.Read(4, out packageName); //packageName is taken from the joined table Package
            }
        }
        public static void GetObjectData(Database.Interfaces.IConnection db,
                                           long objectId,
                                           out string objectName,
                                           out long packageId,
                                           out string packageName)
        {
            string desc;
            // Runs the same query as the six-argument overload; the description is read there and
            // then discarded here.
            GetObjectData(db, objectId,out objectName,out packageId, out packageName, out desc);
        }
    }
}
