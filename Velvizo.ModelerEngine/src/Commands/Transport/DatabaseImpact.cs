/*
 * Checks that an environment belongs to the current solution, then calculates and/or applies a
 * schema impact sequence on that environment's database, depending on the request mode. Execute
 * opens a master transaction and validates. Validation builds the solution's database specs from
 * its package and table rows and gathers a binaries bundle of changes since the environment's last
 * impact. The command then opens the environment database and calculates a sequence, adding binary
 * delete and copy steps and listing every step in Response.Steps. It can also execute the sequence
 * and record the new impact time in the master database. The fields _sequence and _newImpactTime
 * carry values from calculation into execution, and both survive on the instance between Execute
 * calls.
 */
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Transport {
    /// <summary>
    /// Request must be filled before Execute is called, and Response is only meaningful afterwards;
    /// GetResponse returns that same ResponseInfo object.
    /// </summary>
    public sealed class DatabaseImpact : ICommand {
        public sealed class RequestInfo {
            long environmentId;
            ImpactMode mode;

            public long EnvironmentId { get => environmentId; set => environmentId = value; }

            public ImpactMode Mode { get => mode; set => mode = value; }
        }

        /// <summary>
        /// Success starts false and UserErrorMessage null until Execute sets them; Steps is created
        /// in the constructor, so it is never null.
        /// </summary>
        public sealed class ResponseInfo : IResponse {
            bool success;
            string userErrorMessage;

            public bool Success { get => success; set => success = value; }

            public string UserErrorMessage { get => userErrorMessage; set => userErrorMessage = value; }

            public List<ResultRow> Steps { get; private set; }

            internal ResponseInfo () {
                Steps = new List<ResultRow> ();
            }
        }

        public sealed class ResultRow {
            ImpactStepIcon icon;
            string description;

            public ImpactStepIcon Icon { get => icon; set => icon = value; }
            public string Description { get => description; set => description = value; }
        }

        readonly RequestInfo request;
        readonly ResponseInfo response;
        readonly Service _service;
        /// <summary>
        /// Only assigned when the mode includes calculation, so ExecuteFromPreviousResult runs
        /// whatever sequence an earlier Execute on this same instance left here.
        /// </summary>
        ImpactSequence _sequence;
        /// <summary>
        /// Set during validation only when the mode includes calculation; in
        /// ExecuteFromPreviousResult mode the value written back is the one kept from the earlier
        /// calculating run.
        /// </summary>
        DateTime _newImpactTime;

        public RequestInfo Request {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get { return request; }
        }

        public ResponseInfo Response {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get { return response; }
        }

        /// <summary>
        /// Private backing events; the public accessors below just add and remove handlers on them.
        /// </summary>
        event EventHandler<ImpactStepEventArgs> analysisProgress;
        event EventHandler<ImpactStepEventArgs> executionProgress;

        public event EventHandler<ImpactStepEventArgs> AnalysisProgress {
            [MethodImpl (MethodImplOptions.NoInlining)]
            add { analysisProgress += value; }
            [MethodImpl (MethodImplOptions.NoInlining)]
            remove { analysisProgress -= value; }
        }

        public event EventHandler<ImpactStepEventArgs> ExecutionProgress {
            [MethodImpl (MethodImplOptions.NoInlining)]
            add { executionProgress += value; }
            [MethodImpl (MethodImplOptions.NoInlining)]
            remove { executionProgress -= value; }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        internal DatabaseImpact (Service service) {
            request = new RequestInfo ();
            response = new ResponseInfo ();
            _service = service;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public void Execute () {
            // Both the master connection and its transaction are disposed on every path. On
            // success the master transaction is committed even for CalculateOnly, and on
            // validation failure it is rolled back.
            using (var masterDb = _service.OpenMaster ()) {
                using (var masterTx = masterDb.BeginTransaction ()) {
                    ImpactValidationResult validation;
                    string errorMessage;
                    if (ValidateRequest (masterTx, out validation, out errorMessage)) {
                        ExecuteValidated (masterTx, validation);
                        Response.Success = true;
                        masterTx.Commit ();
                    } else {
                        Response.Success = false;
                        Response.UserErrorMessage = errorMessage;
                        masterTx.Rollback ();
                    }
                }
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        bool ValidateRequest (ITransaction masterTx, out ImpactValidationResult result, out string errorMessage) {
            // DatabaseSpecs stays null if validation stops early; callers only read the result
            // when the method returns true.
            result = new ImpactValidationResult {
                DatabaseSpecs = null,
                EnvironmentRecord = EnvironmentRecord.ReadFromMaster (masterTx.Parent, Request.EnvironmentId),
            };

            // An environment from another solution is rejected with a resource message before any
            // solution data is read.
            if (result.EnvironmentRecord.SolutionId != _service.CurrentSolutionId) {
                errorMessage = Resources.Utilities.GetUserMessageFromCode (12448);
                return false;
            }

            errorMessage = null;
            using (var db = _service.OpenSolution ()) {
                using (var tx = db.BeginTransaction ()) {
                    // The timestamp comes from the master connection and is taken before the
                    // bundle is built, so later runs compare against the moment this analysis
                    // started.
                    if (RequestIncludesCalculate ()) {
                        _newImpactTime = masterTx.Parent.GetCurrentTimeStamp ();
                    }
                    var dbSpecs = GetDatabaseSpecs (db);
                    // On failure errorMessage carries the text produced by IsValid; on success it
                    // is reset to an empty string below.
                    if (!dbSpecs.IsValid (out errorMessage)) {
                        return false;
                    }

                    // The solution transaction is never committed; it is only used to read and is
                    // disposed when the using block ends.
                    var bundle = GetBinariesBundle (masterTx, tx);

                    result.DatabaseSpecs = dbSpecs;
                    result.Bundle = bundle;
                }
            }

            errorMessage = "";
            return true;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        BinariesBundle GetBinariesBundle (ITransaction masterTx, ITransaction solutionTx) {
            // The bundler is seeded with the environment's last impact time, so RunUpdate collects
            // only binaries relative to that moment.
            var bundler = new BinariesBundler (GetLastImpact (masterTx, Request.EnvironmentId));
            bundler.RunUpdate (solutionTx);
            return bundler.Bundle;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        DateTime GetLastImpact (ITransaction masterTx, long environmentId) {
            var tableId = MasterDbBuilder.GetTableId (MasterDbBuilder.TablesEnum.Environment);
            var result = new DateTime ();
            // The cursor filters the Environment table on the requested id and reads only the
            // LastImpact field.
            using (var curEnv = masterTx.Parent.CreateCursor (tableId, 0, 1)) {
                curEnv.Specs.AddField (MasterDbBuilder.EnvironmentFields.LastImpact);
                curEnv.Specs.AddEqualCondition (MasterDbBuilder.EnvironmentFields.EnvironmentId, environmentId);
                curEnv.Open ();
                if (curEnv.Next ()) {
                    curEnv.Read (1, out result);
                    return result;
                }
                // With no matching environment row, a fixed early date is used, so the bundle
                // treats everything as newer than the last impact.
                return new DateTime (1960, 1, 1);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void UpdateLastImpact (ITransaction tx) {
            var tableId = MasterDbBuilder.GetTableId (MasterDbBuilder.TablesEnum.Environment);
            // The row is identified by EnvironmentId and only LastImpact is set. Because this goes
            // through the master transaction, it becomes permanent only when Execute commits.
            var values = new Dictionary<int, Extensibility.Operation.Cell> {
                { MasterDbBuilder.EnvironmentFields.EnvironmentId, Request.EnvironmentId },
                { MasterDbBuilder.EnvironmentFields.LastImpact, _newImpactTime},
            };
            tx.GetTable (tableId).Editor.Update (values);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void ExecuteValidated (ITransaction masterTx, ImpactValidationResult validation) {
            // The adapter comes from the environment record and this node; it is kept after the
            // database is disposed so its pool can be released.
            var adapter = validation.EnvironmentRecord.GetAdapter (_service.Node);
            using (var envDb = adapter.OpenDatabase (validation.EnvironmentRecord.Name)) {
                using (var envTx = envDb.BeginTransaction ()) {
                    // One engine serves both phases, so its progress events are wired separately
                    // for analysis and execution.
                    var engine = new ImpactEngine ();
                    CalculateIfNeeded (envTx, validation, engine);
                    ExecuteIfNeeded (masterTx, envTx, engine);
                }
            }
            // Runs after the environment connection is disposed, and is skipped if an exception
            // escapes the block above.
            ReleaseConnectionIfNeeded (validation, adapter);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        static void ReleaseConnectionIfNeeded (ImpactValidationResult validation, IAdapter adapter) {
            // Adapters that cannot share connections have their pool for this environment cleared
            // after each run.
            if (!adapter.Supports.CanShareConnection) {
                adapter.ClearConnectionPool (validation.EnvironmentRecord.Name);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void ExecuteIfNeeded (ITransaction masterTx, ITransaction envTx, ImpactEngine engine) {
            // The environment transaction is committed only here; in CalculateOnly mode it is
            // disposed uncommitted, so calculation leaves the environment database unchanged.
            if (Request.Mode == ImpactMode.CalculateAndExecute || Request.Mode == ImpactMode.ExecuteFromPreviousResult) {
                engine.ExecuteProgressUpdate += new EventHandler<ImpactStepEventArgs> (ExecutionProgressHandler);
                engine.ExecuteImpact (envTx, _sequence);
                // The last impact time is written before the environment commit, but it reaches
                // the master database only when Execute commits afterwards.
                UpdateLastImpact (masterTx);
                envTx.Commit ();
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void CalculateIfNeeded (ITransaction envTx, ImpactValidationResult validation, ImpactEngine engine) {
            if (RequestIncludesCalculate ()) {
                engine.AnalysisProgressUpdate += new EventHandler<ImpactStepEventArgs> (AnalysisProgressHandler);
                // The calculated sequence replaces any earlier one on the instance; bytecode steps
                // are added before the steps are listed, so the response shows them too.
                _sequence = engine.CalculateImpact (envTx, validation.DatabaseSpecs);
                AddBytecodeSteps (validation.Bundle);
                ShowSteps (envTx, validation.DatabaseSpecs, _sequence);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        bool RequestIncludesCalculate () {
            return Request.Mode == ImpactMode.CalculateOnly || Request.Mode == ImpactMode.CalculateAndExecute;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void AddBytecodeSteps (BinariesBundle bundle) {
            // Each delete is inserted at position 0, so deletes end up ahead of all calculated
            // steps in reverse bundle order. For example, Deleted [5, 9] gives DeleteBinary 9,
            // DeleteBinary 5, then the schema steps.
            foreach (long deletedId in bundle.Deleted) {
                int id = (int)deletedId;
                _sequence.InsertStep (0, new DeleteBinary (id));
            }

            // Copies are appended after every schema step, each carrying the compiled object's
            // bytecode and its package name.
            foreach (var compiledItem in bundle.Items) {
                var newBin = new BinarySpecs {
                    CompiledId = compiledItem.ObjectId,
                    PackageId = compiledItem.PackageId,
                    CompiledName = compiledItem.ObjectName,
                    CompileType = compiledItem.ObjectTypeId,
                    Bytecode = compiledItem.Bytecode,
                };
                _sequence.AddStep (new CopyBinary (newBin, compiledItem.PackageName));
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void ShowSteps (ITransaction tx, IDatabaseSpecs dbSpecs, ImpactSequence sequence) {
            // Cleared first so repeated runs on the same instance do not accumulate rows;
            // descriptions are resolved against the environment transaction and the solution
            // specs.
            Response.Steps.Clear ();
            foreach (var step in sequence.Steps) {
                Response.Steps.Add (new ResultRow { Icon = step.Icon, Description = step.GetDescription (tx, dbSpecs) });
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void AnalysisProgressHandler (object sender, ImpactStepEventArgs e) {
            // The engine's sender is passed through unchanged, and nothing happens when no
            // subscriber is attached.
            analysisProgress?.Invoke (sender, e);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void ExecutionProgressHandler (object sender, ImpactStepEventArgs e) {
            executionProgress?.Invoke (sender, e);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        IDatabaseSpecs GetDatabaseSpecs (IConnection db) {
            // Packages are loaded before tables, and tables are added with their package id and
            // name.
            IDatabaseSpecs dbSpecs = StructureFactory.CreateDatabaseSpecs ();
            LoadPackages (db, dbSpecs);
            LoadTables (db, dbSpecs);
            return dbSpecs;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void LoadPackages (IConnection db, IDatabaseSpecs dbSpecs) {
            var tableId = SolutionDbBuilder.GetTableId (SolutionDbBuilder.TablesEnum.Package);
            var packageId = new long ();
            var packageName = default (string);
            using (var curPkg = db.CreateCursor (tableId, 0, 0)) {
                // Reads every column from PackageId through PackageName, then adds one package per
                // row with no filter.
                curPkg.Specs.AddFieldRange (SolutionDbBuilder.PackageFields.PackageId, SolutionDbBuilder.PackageFields.PackageName);
                curPkg.Open ();

                while (curPkg.Next ()) {
                    curPkg.Read (SolutionDbBuilder.PackageFields.PackageId, out packageId);
                    curPkg.Read (SolutionDbBuilder.PackageFields.PackageName, out packageName);
                    dbSpecs.AddPackage (packageId, packageName);
                }
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        void LoadTables (IConnection db, IDatabaseSpecs dbSpecs) {
            // All table ids are collected and their cursor closed before any per-table reads run
            // on the same connection.
            var tableIds = BuildTableList (db);
            foreach (var tableId in tableIds) {
                var tableInfo = TableInfoReader.ReadTable (db, tableId);
                long packageId;
                string packageName;
                var tableName = TableInfoReader.GetTableName (db, tableId, out packageId, out packageName);
                ITableSpecs tableSpecs;
                // Combines the table's structure info with its name and owning package into the
                // specs added to the database.
                TableInfoSpecs.GetTableSpecs (db, tableInfo, tableId, tableName, packageId, packageName, out tableSpecs);
                dbSpecs.AddTable (tableSpecs);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        List<long> BuildTableList (IConnection db) {
            var result = new List<long> ();
            var tableId = SolutionDbBuilder.GetTableId (SolutionDbBuilder.TablesEnum.Table);
            var tableIdObject = new long ();
            using (var curPkg = db.CreateCursor (tableId, 0, 0)) {
                curPkg.Specs.AddField (SolutionDbBuilder.TableFields.TableId);
                curPkg.Open ();

                while (curPkg.Next ()) {
                    curPkg.Read (SolutionDbBuilder.TableFields.TableId, out tableIdObject);
                    result.Add (tableIdObject);
                }
            }
            return result;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public IResponse GetResponse () {
            return Response;
        }
    }
}
