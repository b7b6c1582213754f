/*
 * Lists the environments stored in the master database for one solution. Execute opens a master
 * connection and a transaction, then a cursor over the environment table filtered on
 * Request.SolutionId. ProcessRow turns each returned row into an EnvironmentPreview and appends it
 * to Response.Environments. Request.SolutionId must be set before Execute, because the filter is
 * built from it at that point.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Master
{
    public sealed class ListEnvironments : ICommand
    {
        private readonly Service _service;
        public RequestInfo Request { get; }
        public ResponseInfo Response { get; }

        public IResponse GetResponse() => Response;

        internal ListEnvironments(Service service)
        {
            Request = new RequestInfo();
            Response = new ResponseInfo();
            _service = service;
        }

        /// <summary>
        /// Success is set and the transaction committed only when reading finishes without
        /// throwing. On an exception, both using blocks dispose the transaction and connection with
        /// no commit, and Success stays false.
        /// </summary>
        public void Execute()
        {
            using (var c = _service.OpenMaster())
            using (var tx = c.BeginTransaction())
            {
                Execute(tx);
                Response.Success = true;
                tx.Commit();
            }
        }

        private void Execute(ITransaction tx)
        {
            var table_id = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Environment);
            using (var cursor = tx.Parent.CreateCursor(table_id, 1, 0))
            {
                // Fields 1 to 5 are selected, but field 3 holds the solution id and serves only as
                // the filter, so ProcessRow reads fields 1, 2, 4 and 5.
                cursor.Specs.AddFieldRange(1, 5);
                cursor.Specs.AddEqualCondition(3, (Cell)(long?)Request.SolutionId);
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
            int adapter_id;
            cursor.Read(4, out adapter_id);
            // The stored integer is cast directly to DatabaseAdapterType so the adapter name can
            // be looked up on the service's node, while AdapterId keeps the raw number.
            var adapter_type = (DatabaseAdapterType)adapter_id;
            string server;
            cursor.Read(5, out server);

            var s = new EnvironmentPreview
            {
                Id = id,
                Name = name,
                AdapterId = adapter_id,
                AdapterName = DatabaseManager.GetAdapterName(_service.Node, adapter_type),
                Server = server
            };
            Response.Environments.Add(s);
        }

        public class RequestInfo
        {
            public long SolutionId { get; set; }
        }

        public class ResponseInfo : IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
            public List<EnvironmentPreview> Environments { get; private set; }

            public ResponseInfo()
            {
                // The list is created empty here, so callers get a list even when no rows match.
                Environments = new List<EnvironmentPreview>();
            }
        }

        public class EnvironmentPreview
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int AdapterId { get; set; }
            public string AdapterName { get; set; }
            public string Server { get; set; }
        }
    }
}
