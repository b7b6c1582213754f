/*
 * Removes an environment. Within a master-database transaction, it reads the environment's record
 * and drops its physical database through an adapter built from that record's connection details.
 * It then deletes the record from the master Environment table and commits. Because the physical
 * drop comes first, the record is deleted only after DropDatabase returns without throwing.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;

namespace Velvizo.ModelerEngine.Commands.Master
{
    public sealed class DropEnvironment: ICommand
    {
        private readonly Service _service;
        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;

        internal DropEnvironment(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        public RequestInfo Request
        {
            get { return _request; }
        }

        public ResponseInfo Response
        {
            get { return _response; }
        }

        /// <summary>
        /// The record is read through the master connection rather than through tx. Success is only
        /// ever set true here, since any failure escapes as an exception before Commit is reached.
        /// </summary>
        public void Execute()
        {
            using (IConnection master = _service.OpenMaster())
            {
                using (ITransaction tx = master.BeginTransaction())
                {
                    EnvironmentRecord envRecord = 
                        ModelerEngine.Transport.EnvironmentRecord.ReadFromMaster(master, Request.EnvironmentId);
                    DropPhysicalDatabase(envRecord);
                    DropEnvironmentRecord(tx, envRecord.Id);

                    Response.Success = true;
                    tx.Commit();
                }
            }                        
        }

        /// <summary>
        /// The adapter is configured from the stored adapter type, server, integrated flag, user
        /// and password, so the drop uses the connection details kept in the record.
        /// </summary>
        private void DropPhysicalDatabase(EnvironmentRecord environment)
        {
            IAdapter adapter = DatabaseManager.CreateAdapter(
                _service.Node, environment.AdapterType, environment.Server,
                environment.Integrated, environment.User, environment.Password);

            adapter.DropDatabase(environment.Name);
        }

        /// <summary>
        /// Deletes the rows whose Id equals envId. The where dictionary holds that single equality.
        /// </summary>
        private void DropEnvironmentRecord(ITransaction tx, long envId)
        {
            long tableId = (long)(MasterDbBuilder.TablesEnum.Environment);
            Dictionary<int, Extensibility.Operation.Cell> where =
                new Dictionary<int, Extensibility.Operation.Cell>
                {
                    { (int)EnvironmentStructure.Id, envId }
                };

            IEditor tableEditor = tx.GetTable(tableId).Editor;
            tableEditor.Delete(where);
        }

        public IResponse GetResponse()
        {
            return Response;
        }

        /// <summary>
        /// EnvironmentId is the only input. It must identify an environment record that
        /// ReadFromMaster can load.
        /// </summary>
        public class RequestInfo
        {
            private long _environmentId;

            public long EnvironmentId
            {
                get
                {
                    return _environmentId;
                }
                set
                {
                    _environmentId = value;
                }
            }

        }

        /// <summary>
        /// UserErrorMessage is never set by this command.
        /// </summary>
        public class ResponseInfo: IResponse
        {
            private bool _success;
            private string _userErrorMessage;

            public bool Success
            {
                get
                {
                    return _success;
                }
                set
                {
                    _success = value;
                }
            }

            public string UserErrorMessage
            {
                get
                {
                    return _userErrorMessage;
                }
                set
                {
                    _userErrorMessage = value;
                }
            }

        }

    }
}
