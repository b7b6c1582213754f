/*
 * Reads every row of the solution table in the master database and returns each row's id and name
 * in Response.Results. Unlike the environment listing, it opens a cursor directly on the master
 * connection without a transaction and applies no filter. RequestInfo carries nothing.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Master
{
    public sealed class ListSolutions : ICommand
    {
        private readonly Service _service;
        public RequestInfo Request { get; }
        public ResponseInfo Response { get; }

        internal ListSolutions(Service service)
        {
            Request = new RequestInfo();
            Response = new ResponseInfo();
            _service = service;
        }

        public void Execute()
        {
            // Success is set only after all rows are read; an exception from the database leaves
            // it false and propagates to the caller.
            ExecuteValidated();
            Response.Success = true;
        }

        private void ExecuteValidated()
        {
            long table_id = MasterDbBuilder.GetTableId(
                MasterDbBuilder.TablesEnum.Solution
            );
            using (var c = _service.OpenMaster())
            using (var cursor = c.CreateCursor(table_id, 1, 0))
            {
                // Only fields 1 and 2 are selected, matching the id and name that ProcessRow
                // reads.
                cursor.Specs.AddFieldRange(1, 2);
                cursor.Open();
                while (cursor.Next())
                    ProcessRow(cursor);
            }
        }

        private void ProcessRow(ICursor cursor)
        {
            int id;
            cursor.Read(1, out id);
            string name;
            cursor.Read(2, out name);
            var s = new SolutionInfo { Id = id, Name = name };
            Response.Results.Add(s);
        }

        public IResponse GetResponse() => Response;

        public class RequestInfo
        {
        }

        public class ResponseInfo : IResponse
        {
            public List<SolutionInfo> Results { get; internal set; }

            public bool Success { get; set; }

            public string UserErrorMessage { get; set; }

            internal ResponseInfo()
            {
                Results = new List<SolutionInfo>();
            }
        }
    }
}
