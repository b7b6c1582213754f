/*
 * Builds a debug-mode Runner for a compiled main module of the open solution, run against an
 * environment defined in the master database. Execute opens a solution connection, checks that the
 * requested compile record is marked Main and has no errors, and only then loads the environment
 * record. With that environment it builds a CompiledSystem holding every package of the
 * environment database and the compiled objects of the main object and all its transitive
 * dependencies. That system and a freshly allocated server prefix go into the Runner.
 * ReleaseConnectionIfNeeded reads _environment, so it needs a prior Execute that got past
 * validation.
 */
using System;
using System.Collections.Generic;

using Velvizo.Extensibility;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Execution;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.ModelerEngine.Commands.Forms {
	public sealed class BuildFormRunner : ICommand {
		public class RequestInfo {
			public IExecutionNode Node { get; set; }
			public long EnvironmentId { get; set; }
			public long MainObjectId { get; set; }
			/// <summary>
			/// Passed through unchanged as RunnerParameters.Delay.
			/// </summary>
			public int Delay { get; set; }
		}
		public class ResponseInfo : IResponse {
			public Runner Runner { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
		private readonly Service _service;
		/// <summary>
		/// Stays null until LoadEnvironment runs inside ExecuteValidated; ReleaseConnectionIfNeeded
		/// dereferences it.
		/// </summary>
		private EnvironmentRecord _environment = null;
		/// <summary>
		/// Filled by BuildStubSystem and handed to the Runner as its StubSystem.
		/// </summary>
		private CompiledSystem _system = null;
		public RequestInfo Request { get; } = new RequestInfo();
		public ResponseInfo Response { get; } = new ResponseInfo();
		public IResponse GetResponse() => Response;
		internal BuildFormRunner(Service service) {
			_service = service;
		}
		public void Execute() {
			using IConnection db = _service.OpenSolution();
			// The && short-circuits, so ExecuteValidated runs only after validation passes, and
			// error carries the message of whichever step failed. On success UserErrorMessage is
			// left untouched.
			if(ValidateRequest(db, out string error) && ExecuteValidated(db, out error)) {
				Response.Success = true;
			}
			else {
				Response.Success = false;
				Response.UserErrorMessage = error;
			}
		}
		private bool ValidateRequest(IConnection db, out string errorMessage) {
			return CompiledExistsAndIsMain(db, out errorMessage);
		}
		private bool CompiledExistsAndIsMain(IConnection db, out string errorMessage) {
			CompileRecord record = LoadHeaderFromSolution(db, Request.MainObjectId);
			// Main is tested before HasErrors, so a non-main compile that also has errors reports
			// the MAIN message.
			if(!record.Main) {
				errorMessage = "Solo se permite crear sistemas a partir de módulos compilados con opción MAIN activando.";
				return false;
			}
			if(record.HasErrors) {
				errorMessage = "No se puede crear una configuración sobre la base de un compilado con errores. Resuelva los errores de compilación del mismo e intente nuevamente.";
				return false;
			}
			errorMessage = ""; 
			return true;
		}
		private static CompileRecord LoadHeaderFromSolution(IConnection db, long compileId) {
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
			using ICursor cursor = db.CreateCursor(tableId, 0, 1);
			cursor.Specs.AddField((int) SolutionCompiledTable.DateModified);
			// The positional reads below depend on this order: field 1 is DateModified, then the
			// range supplies HasErrors and Main as fields 2 and 3.
			cursor.Specs.AddFieldRange((int) SolutionCompiledTable.HasErrors, (int) SolutionCompiledTable.Main);
			cursor.Specs.AddEqualCondition((int) SolutionCompiledTable.Id, compileId);
			cursor.Open();
			CommonTools.CursorNextRequired(cursor, "El compilado configurado con id {0} no se pudo encontrar en la solución.", compileId);
			cursor.Read(1, out DateTime dateModified);
			cursor.Read(2, out bool hasErrors);
			cursor.Read(3, out bool main);
			return new CompileRecord(compileId, dateModified) {
				HasErrors = hasErrors,
				Main = main,
			};
		}
		/// <summary>
		/// Leer la definición necesaria desde la base de datos ambiente master.
		/// </summary>
		private void LoadEnvironment() {
			using IConnection db = _service.OpenMaster();
			// Uses its own master connection, disposed on return, separate from the solution
			// connection held by Execute.
			_environment = EnvironmentRecord.ReadFromMaster(db, Request.EnvironmentId);
		}
		private bool ExecuteValidated(IConnection db, out string errorMessage) {
			LoadEnvironment();
			// The same adapter opens the environment database for the stub system and is passed to
			// the Runner.
			IAdapter adapter = _environment.GetAdapter(_service.Node);
			BuildStubSystem(db, adapter);
			// Loaded only for the name and package values given to the Runner.
			ObjectRecord main = ObjectRecord.LoadFromSolution(db, Request.MainObjectId);
			// The node picks a free port; the launcher's own server then listens on that prefix,
			// which also starts the launch address.
			Request.Node.CreateRandomPortServer(out string prefix).Dispose();
			// The allocated prefix serves as both BaseURL and Prefix, and the runner always runs
			// with DebugMode on.
			Runner runner = new Runner(new RunnerParameters() {
				Node = Request.Node,
				EnvironmentAdapter = adapter,
				AdapterType = _environment.AdapterType,
				DatabaseName = _environment.Name,
				StubSystem = _system,
				ObjectId = Request.MainObjectId,
				ObjectName = main.Name,
				PackageId = main.PackageId,
				PackageName = main.PackageName,
				BaseURL = prefix,
				Prefix = prefix,
				Delay = Request.Delay,
				DebugMode = true,
			});
			Response.Runner = runner;
			errorMessage = "";
			return true;
		}
		/// <summary>
		/// Construir las estructuras necesarias para ejecutar en el árbol del sistema.
		/// </summary>
		private void BuildStubSystem(IConnection db, IAdapter envAdapter) {
			_system = new CompiledSystem();
			LoadPackages(envAdapter);
			// The set includes the main object itself, so its compiled object is loaded along with
			// its dependencies.
			HashSet<long> dependencies = BuildDependenciesSet(db);
			using IConnection envdb = envAdapter.OpenDatabase(_environment.Name);
			// Compile ids come from the solution's dependency table, but each object is loaded
			// from the environment database.
			foreach(long compileId in dependencies)
				CompiledObjectsLoader.LoadCompiledObject(envdb, compileId, _system);
		}
		/// <summary>
		/// Cargar los paquetes en el sistema.
		/// </summary>
		private void LoadPackages(IAdapter adapter) {
			using IConnection db = adapter.OpenDatabase(_environment.Name);
			// Every package in the environment database is registered, whether or not any loaded
			// object uses it.
			foreach(KeyValuePair<long, string> pair in db.PackageNames) {
				CompiledPackage value = new CompiledPackage(pair.Key);
				_system.Packages.Add(pair.Key, pair.Value, value);
			}
		}
		/// <summary>
		/// Construir el conjunto de dependencias.
		/// </summary>
		private HashSet<long> BuildDependenciesSet(IConnection db) {
			long tableDependency = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);
			// Iterative depth-first walk in which resolved doubles as the visited set, so shared
			// or cyclic dependencies are queried once. Example: 10 depends on 11 and 12, and 12 on
			// 11. Pop 10 and push 11 and 12. Pop 12, where 11 is already resolved. Pop 11. The
			// result is {10, 11, 12}.
			Stack<long> pending = new Stack<long>();
			pending.Push(Request.MainObjectId);
			HashSet<long> resolved = new HashSet<long>() {
					Request.MainObjectId
				};
			while(pending.Count > 0) {
				long objectId = pending.Pop();
				using ICursor cursor = db.CreateCursor(tableDependency, 0, 0);
				cursor.Specs.AddField((int) SolutionDependencyTable.DependsCompileId);
				cursor.Specs.AddEqualCondition((int) SolutionDependencyTable.CompileId, objectId);
				cursor.Open();
				while(cursor.Next()) {
					cursor.Read(1, out int dependencyId);
					if(!resolved.Contains(dependencyId)) {
						resolved.Add(dependencyId);
						pending.Push(dependencyId);
					}
				}
			}
			return resolved;
		}
		/// <summary>
		/// Liberar conexión y limpiar la pool.
		/// </summary>
		public void ReleaseConnectionIfNeeded() {
			IAdapter adapter = _environment.GetAdapter(_service.Node);
			// The pool is cleared only for adapters that cannot share a connection; otherwise the
			// call does nothing.
			if(!adapter.Supports.CanShareConnection) {
				adapter.ClearConnectionPool(_environment.Name);
			}
		}
	}
}
