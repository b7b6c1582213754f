/*
 * Runs a compiled system, either as a form served over HTTP or as a single unit test. RunAndCatch
 * looks up the module named by PackageId and ObjectId, requires it to be a form, starts a server
 * from the node, and turns any exception into an ExecutionResult instead of throwing. Each request
 * then opens its own database connection and builds a RequestContext with the shared cache and the
 * current delay. It hands that context to HttpRequestHandler and re-raises the handler's
 * RequestObject events as the launcher's own.
 */
using System;
using System.Collections.Generic;

using Velvizo;
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Deployment;
using Velvizo.Execution.Compiling.Deployment.Blocks;

using Velvizo.Execution.Node;

using System.Threading.Tasks;
using Velvizo.Execution.Server.Front;

namespace Velvizo.Execution.Running
	{
	public sealed class Launcher : IDisposable
		{
		/// <summary>
		/// Only Delay is guarded by a lock, so ModifyLatency and the request handling on the
		/// server's background thread read and write it through the same lock.
		/// </summary>
		public class Parameters
			{
			public IExecutionNode Node {get; set;}
			public CompiledSystem System {get; set;}
			public IDebugReceiver Receiver {get; set;}
			public Velvizo.Database.Interfaces.IAdapter Adapter{get; set;}
			public string DatabaseName {get; set;}
			public string Prefix {get; set;}
			
			public long PackageId {get; set;}
			public string PackageName {get; set;}
			public long ObjectId {get; set;}
			public string ObjectName {get; set;}
			
			public string BaseURL{get; set;}
			public bool DebugMode {get; set;}
			
			public Parameters()
				{
				_mylock = new object();
				}
			private readonly object _mylock;
			private int _delay;
			public int Delay
				{
				get{lock(_mylock){return _delay;}}
				set{lock(_mylock){_delay = value;}}
				}
			}
			
		private readonly Parameters _param;
		/// <summary>
		/// One cache is created per launcher and passed into every RequestContext, so all requests
		/// and unit test runs share it.
		/// </summary>
		private readonly ServerCache _cache;
		private IHttpServer _server;
		
		public event EventHandler<RequestObjectEventArgs> RequestObject;
		
		public Launcher(Parameters parameters)
			{
			_cache = new ServerCache();
			_param = parameters;
			}
			
		/// <summary>
		/// The connection is opened only when an Adapter is set; otherwise the context gets a null
		/// database. It is kept in _connection and released by Dispose rather than at the end of
		/// the run.
		/// </summary>
		public async Task RunUnitTest(string package, string module)
			{
			if(_param.Adapter != null)
				_connection = _param.Adapter.OpenDatabase(_param.DatabaseName);
			using(RequestContext rc = new RequestContext()
				{
				System = _param.System, 
				Receiver = _param.Receiver, 
				Database = _connection, 
				DebugMode = _param.DebugMode, 
				Cache = _cache,
				})
				{
				ExecutionContext eco = new ExecutionContext(rc, _param.BaseURL);
				await _param.System.Run(eco, package, module);
				}
			}
			
		/// <summary>
		/// Completed means the server was started, because RunBackground returns while the server
		/// keeps running.
		/// </summary>
		public ExecutionResult RunAndCatch()
			{
			try
				{
				// get the main module
				CompiledModule module = GetMainModule();
				StartServer(module);
				return new ExecutionResult()
					{
					ResultType = ExecutionResultType.Completed
					};
				}
			catch(Exception e)
				{
				return PopulateErrorContext(e);
				}
			}
			
		/// <summary>
		/// Only the message is kept, and StackDump is an empty list.
		/// </summary>
		private ExecutionResult PopulateErrorContext(Exception e)
			{
			ExecutionResult result = new ExecutionResult()
				{
				ResultType = ExecutionResultType.Exception,				
				ErrorMessage = e.Message,
				StackDump = new List<string>(),
				};

			return result;
			}
			
		private CompiledModule GetMainModule()
			{
			return _param.System.Packages.GetFromId(_param.PackageId).Modules.GetFromId(_param.ObjectId);
			}
			
		private void StartServer(CompiledModule compiled)
			{
			VerifyArgument(compiled.Type == ModuleType.Form, @"a form is required");
			
			// StopExecution and GetConnections use _server, so they need StartServer to have run
			// first.
			_server = _param.Node.CreateServer(_param.Prefix);

			_server.DefaultPackage = _param.PackageName;
			_server.DefaultForm = _param.ObjectName;
			_server.ProcessRequest += ProcessRequest;
			
			// runs the server on a background thread
			_server.RunBackground();
			}
			
		
		internal static void VerifyArgument(bool condition, string message)
			{
			if(!condition)
				throw new ArgumentException(message);
			}
			
		public void StopExecution()
			{
			_server.Close();
			}
			
		/// <summary>
		/// No separator is added after BaseURL, so "base/" with package "Pkg" and object "Main"
		/// gives "base/Pkg/Main".
		/// </summary>
		public string GetAddress()
			{
			return _param.BaseURL + _param.PackageName + "/" + _param.ObjectName;
			}
		
		private void ProcessRequest(object sender, ServerRequestEventArgs e)
			{
			// Wait blocks the thread that raised the event until the request is fully processed,
			// and any failure comes out wrapped in an AggregateException.
			ProcessRequestAsync(sender, e).Wait();
			}
			
		private async Task ProcessRequestAsync(object sender, ServerRequestEventArgs e)
			{
			// Each request opens and disposes its own connection, separate from _connection.
			// Unlike RunUnitTest, this line does not check whether Adapter is null.
			using (Velvizo.Database.Interfaces.IConnection connection = _param.Adapter.OpenDatabase(_param.DatabaseName))
				{
				using(RequestContext rc = new RequestContext()
					{
					Database = connection, 
					Listener = e.Context,
					Receiver = _param.Receiver,
					Server = _server,
					System = _param.System,
					Delay = _param.Delay,
					DebugMode = _param.DebugMode,
					Cache = _cache
					})
					{
					HttpRequestHandler handler = new HttpRequestHandler(rc);
					handler.RequestObject += RequestObjectHandler;
					await handler.ProcessRequest();
					}
				}
			}
			
		private void RequestObjectHandler(object sender, RequestObjectEventArgs e)
			{
			RequestObject?.Invoke(this, e);
			}
			
		public void ModifyLatency(int milliseconds)
			{
			_param.Delay = milliseconds;
			}
			
		public Connections GetConnections()
			{
			return _server.Connections;
			}
			
		/// <summary>
		/// Both fields are set to null after disposal, so a second call does nothing.
		/// </summary>
		public void Dispose()
			{
			if(_server != null)
				{
				_server.Dispose();
				_server = null;
				}
			if(_connection != null)
				{
				_connection.Dispose();
				_connection = null;
				}
			}
		private Velvizo.Database.Interfaces.IConnection _connection;
		}
	}
