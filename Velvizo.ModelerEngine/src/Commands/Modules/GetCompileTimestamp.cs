/*
 * Reads the compile timestamp stored for one object. It opens the solution and positions a cursor
 * on the Compiled table, filtered on field 1 equal to the requested object id. It requires a
 * matching row and reads field 2 of that row as the timestamp. Whenever Execute completes, both
 * Success and Found are true.
 */
using System;
using Velvizo.Database.Interfaces;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Modules;

public sealed class GetCompileTimestamp : ICommand {
    private readonly Service _service;
    public RequestInfo Request { get; }
    public ResponseInfo Response { get; }

    public IResponse GetResponse() => Response;

    internal GetCompileTimestamp(Service service) {
        Request = new RequestInfo();
        Response = new ResponseInfo();
        _service = service;
    }

    public void Execute() {
        long compiledTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
        
        DateTime timestamp;
        using (IConnection db = _service.OpenSolution())
        using (ICursor c = db.CreateCursor(compiledTableId, 0, 1)) {
            // Fields 1 and 2 are requested: field 1 carries the object-id filter and field 2 is
            // read as the timestamp below.
            c.Specs.AddFieldRange(1, 2);
            c.Specs.AddEqualCondition(1, Request.ObjectId);
            c.Open();
            // The message and the object id are passed to CommonTools.CursorNextRequired for the
            // case where the object has no compiled row.
            CommonTools.CursorNextRequired(c, $"compiled record missing for object {Request.ObjectId}", Request.ObjectId);
            c.Read(2, out timestamp);
        }

        Response.Success     = true;
        Response.Found       = true;
        Response.TimeStamp   = timestamp;
    }

    public class RequestInfo {
        public long ObjectId { get; set; }
    }

    public class ResponseInfo : IResponse {
        public bool     Found       { get; set; }
        public DateTime TimeStamp   { get; set; }
        public bool     Success     { get; set; }
        public string   UserErrorMessage { get; set; }
    }
}
