/*
 * Loads one solution object's record and, depending on its type, attaches either its domain
 * definition with the matching field definition or its table layout. Execute reads the
 * ObjectRecord for Request.ObjectId, stores it in Response, and then fills DatatypeInfo for
 * domains or TableInfo for tables. For any other type only ObjectRecord is set, and DatatypeInfo
 * and TableInfo stay null.
 */
using System.Diagnostics.CodeAnalysis;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class GetObjectInfo : ICommand
    {
        private readonly Service _service;
        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;
        public RequestInfo Request { get { return _request; } }
        public ResponseInfo Response { get { return _response; } }

        public IResponse GetResponse()
        {
            return Response;
        }

        internal GetObjectInfo(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        public void Execute()
        {
            using (IConnection db = _service.OpenSolution())
            {
                // Success is set to true whenever loading returns without throwing. An exception
                // propagates out of the using block and leaves Success false.
                var record = ObjectRecord.LoadFromSolution(db, Request.ObjectId);

                ExecuteValidated(db, record);
                Response.Success = true;
            }
        }

        private void ExecuteValidated(IConnection db, ObjectRecord record)
        {
            Response.ObjectRecord = record;
            // The type comparison decides which of the two detail properties gets filled; a domain
            // never gets TableInfo and a table never gets DatatypeInfo.
            if (record.ObjectType == UserObjectType.Domain)
            {
                ExecuteDomain(db);
            }
            else if (record.ObjectType == UserObjectType.Table)
            {
                ExecuteTable(db);
            }
        }

        private void ExecuteDomain(IConnection db)
        {
            Response.DatatypeInfo = new DatatypeDetails()
            {
                Domain = DomainRecord.GetFromSolution(db, Request.ObjectId)
            };
            // This is a two-step lookup: the domain record supplies FieldDefId, which keys the
            // field definition load, so the domain must be read first.
            int fieldDefId = Response.DatatypeInfo.Domain.FieldDefId;
            Response.DatatypeInfo.FieldDefinition = FieldDefinitionRecord.GetFromSolution(db, fieldDefId);
        }

        private void ExecuteTable(IConnection db)
        {
            // The table details are keyed by the same Request.ObjectId that loaded the
            // ObjectRecord.
            Response.TableInfo = TableInfoReader.ReadTable(db, Request.ObjectId);
        }

        public class RequestInfo
        {
            public long ObjectId { get; set; }
        }

        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; }

            public string UserErrorMessage { get; set; }
            public ObjectRecord ObjectRecord { get; internal set; }
            public DatatypeDetails DatatypeInfo { get; internal set; }
            public TableInfo TableInfo { get; internal set; }
        }

        public class DatatypeDetails
        {
            public DomainRecord Domain { get; internal set; }
            public FieldDefinitionRecord FieldDefinition { get; internal set; }
        }
    }

}
