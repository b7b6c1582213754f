/*
 * Builds a Runner for a form given by package and form name, in a database described directly by
 * the request's EnvironmentRoute rather than by a solution. Execute first checks the request
 * fields. It then opens the database through OpenDatabase, which also stores the adapter, and
 * resolves the package id and the form's compile id by name. Next it verifies that the compile is
 * a main form and fills a CompiledSystem with every compiled object in that database. Only
 * field-validation failures land in the response; lookup and verification failures are thrown as
 * InvalidOperationException. TestConnection reuses the environment checks and just opens and
 * closes a connection.
 */
using System;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Node;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Execution;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Forms {
	public sealed class BuildStandaloneRunner : ICommand {
#pragma warning disable IDE1006 // Estilos de nombres
		public class RequestInfo {
			public EnvironmentRoute Environment { get; set; } = new EnvironmentRoute();
			public string PackageName { get; set; }
			public string FormName { get; set; }
			public string Prefix { get; set; }
		}
		public class ResponseInfo : IResponse {
			public Runner Runner { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
		}
		private readonly RequestInfo _request = new RequestInfo();
		private readonly ResponseInfo _response = new ResponseInfo();
		/// <summary>
		/// Set by BuildRunnerParameters and read by Execute immediately afterwards.
		/// </summary>
		private RunnerParameters _parameters;
		/// <summary>
		/// Assigned as a side effect of OpenDatabase; RunnerParameters reads it, so a connection
		/// must be opened first.
		/// </summary>
		private IAdapter _adapter;
		private readonly IPlatformNode _node;

		public RequestInfo Request => _request;
		public ResponseInfo Response => _response;
		public IResponse GetResponse() => Response;
		internal BuildStandaloneRunner(IPlatformNode node) {
			_node = node;
		}

		public void Execute() {
			// Exceptions from package, object or form checks propagate out of Execute instead of
			// filling UserErrorMessage.
			if(ValidateRequest(out string error)) {
				BuildRunnerParameters();
				Response.Runner = new Runner(_parameters);
				Response.Success = true;
			}
			else {
				Response.Success = false;
				Response.UserErrorMessage = error;
			}
		}
		private void BuildRunnerParameters(IConnection db) {
			//package id.
			long packageId = FindPackage(db);
			//object id
			long objectId = FindObject(db, packageId);
			// Package, object and form checks each throw on failure, so the parameters below are
			// built only for a verified main form.
			VerifyObjectIsMainForm(db, objectId);
			// BaseURL is left empty here, and Prefix comes straight from the request.
			_parameters = new RunnerParameters() {
				Node = _node,
				DatabaseName = Request.Environment.DatabaseName,
				AdapterType = Request.Environment.AdapterType,
				EnvironmentAdapter = _adapter,
				Prefix = Request.Prefix,
				PackageId = packageId,
				PackageName = Request.PackageName,
				ObjectId = objectId,
				ObjectName = Request.FormName,
				StubSystem = BuildStubSystem(db),
				BaseURL = "",
			};
			BuildStubSystem(db);
		}
		/// <summary>
		/// Probar la conexión a base de datos.
		/// </summary>
		public bool TestConnection(out string error) {
			// Only database name and credentials are checked; package, form and prefix are not
			// needed to test a connection.
			if(!ValidateEnvironment(out error))
				return false;
			// The connection is opened and disposed immediately; any exception's message becomes
			// the returned error.
			try {
				using IConnection db = OpenDatabase();
				error = "";
				return true;
			}
			catch(Exception ex) {
				error = ex.Message;
				return false;
			}
		}
		private bool ValidateRequest(out string errorMessage) {
			// The checks run in a fixed order, so the first missing value decides the message:
			// package, environment, form, then prefix.
			if(string.IsNullOrEmpty(Request.PackageName)) {
				errorMessage = "Debe indicar un nombre de paquete.";
				return false;
			}
			if(!ValidateEnvironment(out errorMessage))
				return false;
			if(string.IsNullOrEmpty(Request.FormName)) {
				errorMessage = "Debe indicar un nombre de formulario.";
				return false;
			}
			if(string.IsNullOrEmpty(Request.Prefix)) {
				errorMessage = "Debe especificar un prefijo para las tablas de datos.";
				return false;
			}
			errorMessage = "";
			return true;
		}
		private bool ValidateEnvironment(out string errorMessage) {
			if(string.IsNullOrEmpty(Request.Environment.DatabaseName)) {
				errorMessage = "Debe indicar el nombre de una base de datos.";
				return false;
			}
			if(MissingCredentials()) {
				errorMessage = "Debe indicar el nombre de usuario y contraseña para acceder a la base de datos.";
				return false;
			}
			errorMessage = "";
			return true;
		}
		/// <summary>
		/// Integrated authentication skips the credential check. Example: Integrated false,
		/// UserName set and Password null counts as missing.
		/// </summary>
		private bool MissingCredentials() => !Request.Environment.Integrated
				&& (string.IsNullOrEmpty(Request.Environment.UserName) || string.IsNullOrEmpty(Request.Environment.Password));
		private void BuildRunnerParameters() {
			using IConnection db = OpenDatabase();
			BuildRunnerParameters(db);
		}
		private IConnection OpenDatabase() {
			// Each call rebuilds the adapter from the route and overwrites _adapter.
			_adapter = Request.Environment.GetAdapter(_node);
			return _adapter.OpenDatabase(Request.Environment.DatabaseName);
		}
		private long FindPackage(IConnection db) {
			// Name lookups throw InvalidOperationException with the requested names in the message
			// when nothing matches.
			if(db.FindPackage(Request.PackageName, out long packageId))
				return packageId;
			throw new InvalidOperationException(string.Format("No se pudo encontrar el paquete «{0}» en la base de datos.", Request.PackageName));
		}
		private long FindObject(IConnection db, long packageId) {
			if(db.FindCompiled(packageId, Request.FormName, out long compileId))
				return compileId;
			throw new InvalidOperationException(string.Format("No se pudo encontrar el objeto «{0}» en el paquete «{1}».", Request.FormName, Request.PackageName));
		}
		/// <summary>
		/// Verificar que el objeto indicado sea un formulario principal.
		/// </summary>
		private static void VerifyObjectIsMainForm(IConnection db, long objectId) {
			//leer headers
			BinarySpecs binarySpecs = db.ReadCompiled(objectId);
			// The compile type is checked before deserializing, so bytecode is only read for
			// objects that pass this test.
			Verify(binarySpecs.CompileType == 7, "El objeto seleccionado no es un formulario.");
			BytecodeReader<CompiledModule> reader = new BytecodeReader<CompiledModule>();
			CompiledModule loaded = Deserialize(binarySpecs, reader);
			Verify(loaded.Form.MainForm, "El formulario no está configurado como formulario principal de una aplicación.");
		}
		internal static void Verify(bool condition, string error) {
			if(!condition)
				throw new InvalidOperationException(error);
		}
		internal static CompiledModule Deserialize(BinarySpecs specs, BytecodeReader<CompiledModule> reader) {
			// Only SerializationException is translated, so callers see the same exception type as
			// for other verification failures; anything else passes through.
			try {
				return reader.ReadFromBinary(specs.Bytecode);
			}
			catch(SerializationException) {
				throw new InvalidOperationException("No se pudo leer el objeto del compilado.");
			}
		}
		private CompiledSystem BuildStubSystem(IConnection db) {
			CompiledSystem value = new CompiledSystem();
			// LoadAll fills the system with the database's compiled objects, not just the form and
			// its dependencies.
			CompiledObjectsLoader loader = new CompiledObjectsLoader(value);
			loader.LoadAll(db);
			return value;
		}
	}
}
