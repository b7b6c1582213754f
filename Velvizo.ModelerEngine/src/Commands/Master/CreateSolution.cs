/*
 * Creates a solution inside one master-database transaction. The request is checked; if it passes,
 * a separate database named after the solution is created and given its structure, and a row
 * holding the name is inserted into the master Solution table, whose new id goes into the
 * response. If any check fails, the transaction is rolled back and a library literal becomes the
 * user error message. When FillDefaults is set and creation succeeded, a second phase runs after
 * the master connection is closed. It logs into the new solution, seeds packages, a folder, two
 * domains and a main form, then creates a testing environment under a free numbered name.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.Database.Impact;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Commands.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Master
{
    // Creates a new solution: a database to hold the solutions objects, and
    // a record on the master database, that points to this solutions database.
    // When defaults are requested, the solution is populated and an
    // environment is created for testing as well

    public sealed class CreateSolution: ICommand
    {
        /// <summary>
        /// Supplies the master connection, the database adapter, the command factory, the solution
        /// login and ExecuteDebug, which every step of this command goes through.
        /// </summary>
        private readonly Service _service;
        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;

        internal CreateSolution(Service service)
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

        public IResponse GetResponse()
        {
            return Response;
        }

        /// <summary>
        /// Validation and the record insert share one master transaction, so a failed check writes
        /// no row to the master table. The default-filling phase runs after that transaction is
        /// committed and the connection disposed, because it logs into the new solution and issues
        /// separate commands.
        /// </summary>
        public void Execute()
        {            
            using (IConnection master = _service.OpenMaster())
            {
                using (ITransaction tx = master.BeginTransaction())
                {
                    string errorMessage;
                    if (ValidateRequest(tx, out errorMessage))
                    {
                        ExecuteValidated(tx);
                        Response.Success = true;
                        tx.Commit();
                    }
                    else
                    {
                        Response.Success = false;
                        Response.UserErrorMessage = errorMessage;
                        tx.Rollback();
                    }
                }
            }

            // Success starts false and is set true only on the committed path, so defaults are
            // seeded only for a solution that was just created.
            if (Response.Success && Request.FillDefaults)
            {
                PopulateSolution(Response.SolutionId);
                CreateTestingEnvironment(Response.SolutionId);
            }
        }

        /// <summary>
        /// The database is created before the master row is inserted. The row's generated id is
        /// what later steps use to log in and to attach the environment.
        /// </summary>
        private void ExecuteValidated(ITransaction tx)
        {
            CreateSolutionDatabase();
            long solutionId = CreateSolutionRecord(tx, Request.Name);
            Response.SolutionId = solutionId;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: a blank name, a name rejected by
        /// Identifiers.IsValidName, an existing Solution row with the same name, then an existing
        /// database with that name on the adapter. Each failure maps to its own library literal,
        /// and on success the message is the empty string.
        /// </summary>
        private bool ValidateRequest(ITransaction tx, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(Request.Name))
            {
                errorMessage = LibraryMng.Instance.GetLiteral(15006);
                return false;
            }

            if (!Identifiers.IsValidName(Request.Name))
            {
                errorMessage = LibraryMng.Instance.GetLiteral(15070);
                return false;
            }

            if (CheckSolution(Request.Name, tx))
            {
                errorMessage = LibraryMng.Instance.GetLiteral(15298);
                return false;
            }

            if (CheckDatabase(_service, Request.Name))
            {
                errorMessage = LibraryMng.Instance.GetLiteral(15396);
                return false;
            }

            errorMessage = "";
            return true;
        }

        /// <summary>
        /// The database gets the solution name and an empty second argument. The returned
        /// connection is disposed right after its structure is filled.
        /// </summary>
        private void CreateSolutionDatabase()
        {
            using (IConnection conn = _service.Adapter.CreateDatabase(
                Request.Name, ""))
            {
                FillStructure(conn);
            }
        }

        /// <summary>
        /// The structure is described by SolutionDbBuilder specs and applied by ImpactEngine in one
        /// transaction on the new database, which is committed before returning.
        /// </summary>
        private void FillStructure(IConnection solution)
        {
            using (ITransaction tx = solution.BeginTransaction())
            {
                SolutionDbBuilder builder = new SolutionDbBuilder();
                builder.Build();
                IDatabaseSpecs dbSpecs = builder.Specs;

                ImpactEngine engine = new ImpactEngine();

                engine.ExecuteImpact(tx, dbSpecs);

                tx.Commit();

            }
        }
        
        /// <summary>
        /// Returns true when the master Solution table already holds a row whose Name equals name.
        /// Only the Id field is selected, and the first Next call reports whether any row matched.
        /// The cursor is opened through tx.Parent.
        /// </summary>
        internal static bool CheckSolution(string name, ITransaction tx)
        {
            bool result;
            long tableId = (long)(MasterDbBuilder.TablesEnum.Solution);
            using (ICursor cursor = tx.Parent.CreateCursor(tableId, 0, 1))
            {
                cursor.Specs.AddField((int)SolutionStructure.Id);
                cursor.Specs.AddEqualCondition((int)SolutionStructure.Name, name);
                cursor.Open();
                result = cursor.Next();
            }
            return result;

        }

        /// <summary>
        /// Returns the adapter's answer for whether a database with this name already exists. In
        /// ValidateRequest, a true result makes validation fail.
        /// </summary>
        internal static bool CheckDatabase(Service service, string name)
        {
            return service.Adapter.CheckDatabase(name);
        }
                
        /// <summary>
        /// Inserts a row with only the Name cell set and returns the insert's out value as the new
        /// solution id.
        /// </summary>
        private long CreateSolutionRecord(ITransaction tx, string name)
        {
            int tableId = (int)(MasterDbBuilder.TablesEnum.Solution);
            Dictionary<int, Extensibility.Operation.Cell> insert =
                new Dictionary<int, Extensibility.Operation.Cell>
                {
                    { (int)SolutionStructure.Name, name}
                };
            long result = 0;
            IEditor tableEditor;
            tableEditor = tx.GetTable(tableId).Editor;
            tableEditor.Insert(insert, out result);
            return result;
        }
        

        /// <summary>
        /// Creates the default objects in dependency order, since each step after the first needs
        /// an id returned by an earlier one. The folder goes into the foundations package, both
        /// domains go into that folder, and the form goes into the main package. If login fails,
        /// nothing is created and false is returned.
        /// </summary>
        private bool PopulateSolution(long solutionId)
        {
            string errorMessage;

            if (_service.LoginSolution(solutionId, out errorMessage))
            {
                long packageId = CreateFoundationsPackage();
                long folderId = CreateDomainsFolder(packageId);
                CreateDomainId(folderId);
                CreateDomainName(folderId);
                long mainId = CreateMainPackage();
                CreateDefaultForm(mainId);
                _service.CloseSolution();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The package's name and description come from the same literal.
        /// </summary>
        private long CreateFoundationsPackage()
        {
            CreatePackage command = _service.CommandFactory.CreatePackage();

            command.Request.Description = LibraryMng.Instance.GetLiteral(
                15544);
            command.Request.Name = LibraryMng.Instance.GetLiteral(15544);

            _service.ExecuteDebug(command);

            return command.Response.PackageId;
        }

        /// <summary>
        /// The folder's parent is the foundations package, identified by the id passed in.
        /// </summary>
        private long CreateDomainsFolder(long packageId)
        {
            CreateFolder command = _service.CommandFactory.CreateFolder();
            command.Request.ObjectInfo.Description = 
                LibraryMng.Instance.GetLiteral(15570);
            command.Request.ObjectInfo.Name = 
                LibraryMng.Instance.GetLiteral(15610);
            command.Request.ObjectInfo.ParentId = packageId;
            command.Request.ObjectInfo.ParentType = ContainerType.Package;
            
            _service.ExecuteDebug(command);

            return command.Response.ObjectId;
        }

        /// <summary>
        /// A numeric domain with MaxLen 8, placed in the domains folder.
        /// </summary>
        private void CreateDomainId(long folderId)
        {
            Commands.Domains.CreateDomain command;

            command = _service.CommandFactory.CreateDomain();
            command.Request.Definition.DataType = Extensibility.Operation.DBDataTypes.DBTypeNumeric;
            command.Request.Definition.MaxLen = 8;
            command.Request.ObjectInfo.Description = 
                LibraryMng.Instance.GetLiteral(15628);
            command.Request.ObjectInfo.Name = 
                LibraryMng.Instance.GetLiteral(620);
            command.Request.ObjectInfo.ParentId = folderId;
            command.Request.ObjectInfo.ParentType = ContainerType.Folder;
            
            _service.ExecuteDebug(command);
        }

        /// <summary>
        /// A string domain with MaxLen 30, placed in the same folder as the numeric domain.
        /// </summary>
        private void CreateDomainName(long folderId)
        {
            Commands.Domains.CreateDomain command;

            command = _service.CommandFactory.CreateDomain();
            command.Request.Definition.DataType = Extensibility.Operation.DBDataTypes.DBTypeString;
            command.Request.Definition.MaxLen = 30;
            command.Request.ObjectInfo.Description = 
                LibraryMng.Instance.GetLiteral(15654);
            command.Request.ObjectInfo.Name = 
                LibraryMng.Instance.GetLiteral(628);
            command.Request.ObjectInfo.ParentId = folderId;
            command.Request.ObjectInfo.ParentType = ContainerType.Folder;            
           
            _service.ExecuteDebug(command);
        }

        /// <summary>
        /// Created after the foundations content. Its returned id becomes the parent of the default
        /// form.
        /// </summary>
        private long CreateMainPackage()
        {
            CreatePackage command = _service.CommandFactory.CreatePackage();

            command.Request.Description = LibraryMng.Instance.GetLiteral(
                2328);
            command.Request.Name = LibraryMng.Instance.GetLiteral(2328);

            _service.ExecuteDebug(command);

            return command.Response.PackageId;
        }

        /// <summary>
        /// The form is created with only a name and parent, then changed by a second command keyed
        /// by the returned FormId. That command marks it as main, takes body HTML from a literal,
        /// sets empty code and favicon, and uses a title equal to the form's name. SkipObjectInfo
        /// is set, and ObjectInfo carries only the id.
        /// </summary>
        private void CreateDefaultForm(long packageId)
        {
            var command = _service.CommandFactory.CreateForm();
            command.Request.ObjectInfo.Name = LibraryMng.Instance.GetLiteral(
                15668);
            command.Request.ObjectInfo.ParentId = packageId;
            command.Request.ObjectInfo.ParentType = ContainerType.Package;

            _service.ExecuteDebug(command);

            long formId = command.Response.FormId;

            var toModify = _service.CommandFactory.ModifyForm();
            toModify.Request.ObjectInfo.Id = formId;
            toModify.Request.BodyOuterHtml = LibraryMng.Instance.GetLiteral(
                15686);
            toModify.Request.Code = "";
            toModify.Request.Favicon = "";
            toModify.Request.Main = true;
            toModify.Request.SkipObjectInfo = true;
            toModify.Request.Title = LibraryMng.Instance.GetLiteral(
                15668);

            _service.ExecuteDebug(toModify);
        }

        private void CreateTestingEnvironment(long solutionId)
        {
            // The availability of environment names is checked against an adapter for the
            // requested environment database type. The environment itself is still created with
            // the Firebird adapter id.
            IAdapter localAdapter = DatabaseManager.CreateAdapter(
                _service.Node, Request.EnvironmentDatabase);

            // When every candidate name is taken, no environment is created and the response is
            // left unchanged.
            if (GetEnvironmentName(localAdapter, out string environmentName))
            {
                CreateEnvironment command = _service.CommandFactory.CreateEnvironment();
                command.Request.AdapterId = DatabaseAdapterType.Firebird;
                command.Request.Integrated = true;
                command.Request.Name = environmentName;
                command.Request.SolutionId = solutionId;

                _service.ExecuteDebug(command);
            }
        }

        /// <summary>
        /// Takes the first candidate for which the adapter reports no existing database. Because
        /// GetCandidates is lazy, later names are never generated. Returns false with a null name
        /// if all candidates are taken.
        /// </summary>
        private bool GetEnvironmentName(IAdapter adapter, out string name)
        {
            foreach(string candidate in GetCandidates(Request.Name, 30))
            {
                if (!adapter.CheckDatabase(candidate))
                {
                    name = candidate;
                    return true;
                }
            }
            name = null;
            return false;
        }

        /// <summary>
        /// Yields 999 names: the candidate followed by a counter from 1 to 999, with the candidate
        /// cut so the total never exceeds maxLen. With maxLen 30, "Shop" gives "Shop1", "Shop2" and
        /// so on. A 35-character name at index 12 is cut to its first 28 characters plus "12", 30
        /// in all. The candidate must not be null, and maxLen must be at least the counter's digit
        /// count, or Substring throws.
        /// </summary>
        internal static IEnumerable<string> GetCandidates(string candidate, int maxLen)
        {
            for(int index = 1; index < 1000; index++)
            {
                // InvariantCulture keeps the counter's formatting independent of the current
                // culture.
                string indexValue = index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                int len = maxLen - indexValue.Length;
                string result;
                if (len < candidate.Length)
                {
                    result = candidate.Substring(0, len) + indexValue;
                }
                else
                {
                    result = candidate + indexValue;
                }

                yield return result;
            }
        }

        /// <summary>
        /// Name serves as the solution record name, the database name and the stem for environment
        /// names. EnvironmentDatabase only selects the adapter that checks environment-name
        /// availability.
        /// </summary>
        public sealed class RequestInfo
        {
            private string _name;
            private bool _fillDefaults;
            private DatabaseAdapterType _environmentDatabase;

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }

            public bool FillDefaults
            {
                get
                {
                    return _fillDefaults;
                }
                set
                {
                    _fillDefaults = value;
                }
            }

            public DatabaseAdapterType EnvironmentDatabase
            {
                get
                {
                    return _environmentDatabase;
                }
                set
                {
                    _environmentDatabase = value;
                }
            }

        }

        /// <summary>
        /// SolutionId is set only when validation passes and stays 0 otherwise. UserErrorMessage is
        /// set only when validation fails.
        /// </summary>
        public sealed class ResponseInfo: IResponse
        {
            private bool _success;
            private string _userErrorMessage;
            private long _solutionId;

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

            public long SolutionId
            {
                get
                {
                    return _solutionId;
                }
                set
                {
                    _solutionId = value;
                }
            }

        }
    }
}
