/*
 * Bundles what one server request works with (cache, server, compiled system, debug receiver,
 * database connection, listener context, handler, descriptor) with a set of running tasks and a
 * semaphore. Every member except Tasks is a plain settable property, so whoever builds the context
 * fills it in, and nothing here checks that any of them is set. Disposal releases the semaphore,
 * if one was assigned, and then blocks until each task in Tasks has finished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Node;
using Velvizo.Execution.Running;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class RequestContext : IDisposable
	{
		private ServerCache _cache;
		private IHttpServer _server;
		private CompiledSystem _system;
		private IDebugReceiver _receiver;
		private IConnection _database;
		private IHttpServerContext _listener;
		private int _delay;
		private bool _debugMode;
		private HttpRequestHandler _requestHandler;
		private Descriptor _descriptor;
		/// <summary>
		/// Created once in the constructor and never replaced; callers add tasks through the Tasks
		/// getter, which returns this same set.
		/// </summary>
		private readonly HashSet<Task> _tasks;
		private Semaphore _mutex;
		/// <summary>
		/// Makes Dispose run Unwind only once, so repeated disposal cannot release the semaphore
		/// twice.
		/// </summary>
		private bool _disposed;
		public ServerCache Cache
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _cache;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_cache = value;
			}
		}
		public IHttpServer Server
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _server;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_server = value;
			}
		}
		public CompiledSystem System
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _system;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_system = value;
			}
		}
		public IDebugReceiver Receiver
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _receiver;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_receiver = value;
			}
		}
		public IConnection Database
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _database;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_database = value;
			}
		}
		public IHttpServerContext Listener
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _listener;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_listener = value;
			}
		}
		public int Delay
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _delay;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_delay = value;
			}
		}
		public bool DebugMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _debugMode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_debugMode = value;
			}
		}
		public HttpRequestHandler RequestHandler
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _requestHandler;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_requestHandler = value;
			}
		}
		public Descriptor Descriptor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _descriptor;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_descriptor = value;
			}
		}
		public HashSet<Task> Tasks
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _tasks;
			}
		}
		public Semaphore Mutex
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _mutex;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_mutex = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			if(!_disposed)
			{
				_disposed = true;
				Unwind();
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Unwind()
		{
			// A semaphore of one, not a Mutex: the request's awaits may end on another thread.
			Semaphore mutex = Mutex;
			// A null Mutex is skipped, so a context that never took the semaphore can still be
			// disposed. Release throws SemaphoreFullException if the count is already at its
			// maximum, so the semaphore should have been acquired once before Dispose.
			if(mutex != null)
			{
				mutex.Release();
			}
			// The release comes before these waits, so a tracked task that is itself waiting on
			// this semaphore can go on rather than block Dispose. Wait rethrows a faulted or
			// canceled task as an AggregateException, which ends the loop early.
			foreach(Task task in Tasks)
			{
				task.Wait();
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RequestContext()
		{
			_tasks = new HashSet<Task>();
		}
	}
}
