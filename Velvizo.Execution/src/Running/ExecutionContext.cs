/*
 * Holds the runtime state that one executing request needs and exposes it to compiled code through
 * IExecutionContext. Function calls push FunctionFrame objects whose slots hold locals, arrays and
 * cursors. Non-local variables, the session id, stored values and parameter bags go to a
 * DocumentController attached with SetDocument. Package and module lookups are forwarded to an
 * ObjectLoader, and the HTTP request and response come from the context given to
 * SetHttpListenerContext. The RequestContext is shared with every context made by CreateParallel,
 * so its task list and semaphore coordinate parallel work, while each context keeps its own stack,
 * document, event and random generator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Library;
using Velvizo.Execution.Node;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.Services;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Running
{
    internal sealed class ExecutionContext : IExecutionContext
    {
        /// <summary>
        /// Raised only by ReportBackgroundError, carrying the exception and the function names
        /// unloaded from the stack.
        /// </summary>
        public event EventHandler<BackgroundErrorEventArgs> BackgroundError;

        /// <summary>
        /// PushFunctionFrame compares this limit against the frames already on the stack before
        /// pushing.
        /// </summary>
        public const Int32 MaxCallStack = 1000;

        private readonly RequestContext _request;

        private readonly IDebugReceiver _receiver;

        /// <summary>
        /// Frames of the calls in progress, innermost on top; emptied by UnloadStackDump.
        /// </summary>
        private readonly Stack<FunctionFrame> _stack;

        /// <summary>
        /// Cached top of _stack, read directly by local variable, array and cursor access instead
        /// of peeking each time.
        /// </summary>
        private FunctionFrame _currentFrame;

        private readonly String _baseUrl;

        /// <summary>
        /// A single slot shared by all frames, so a caller must read a callee's value before
        /// another call overwrites it.
        /// </summary>
        private Cell _returnValue;

        /// <summary>
        /// Null outside an event; WithinEvent tests exactly this.
        /// </summary>
        private CompiledEvent _currentEvent;

        /// <summary>
        /// Null until SetDocument is called; HasDocument, VerifyHasDocument and
        /// GetDocumentController check for that state.
        /// </summary>
        private DocumentController _document;

        private IHttpServerContext _http;

        /// <summary>
        /// Created on the first GetRandom call or replaced by SeedRandom.
        /// </summary>
        private Random _random;

        private readonly Boolean _debug;

        /// <summary>
        /// Built once per context, so each parallel context gets its own loader.
        /// </summary>
        private readonly ObjectLoader _loader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExecutionContext(RequestContext request, string baseUrl)
        {
            _stack = new Stack<FunctionFrame>();
            _request = request;
            _system = request.System;
            _receiver = request.Receiver;
            _database = request.Database;
            _debug = _request.DebugMode;
            _baseUrl = baseUrl;
            // Reads the System and Database properties, which return _system and _database, so
            // this line must stay after those two assignments.
            _loader = new ObjectLoader(System, Database, _debug);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHttpListenerContext(IHttpServerContext http)
        {
            // Must be called before GetResponse or GetRequest, which dereference _http without a
            // check.
            _http = http;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHttpResponse GetResponse()
        {
            return _http.Response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHttpRequest GetRequest()
        {
            return _http.Request;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DebugValue(Cell value)
        {
            // Forwards the value to the debug receiver taken from the request.
            _receiver.DebugValue(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DebugReference(TreeArray value)
        {
            _receiver.DebugReference(value);
        }

        private readonly CompiledSystem _system;

        public CompiledSystem System
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _system; }
        }

        private readonly IConnection _database;
        public IConnection Database
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _database; }
        }

        private String _redirectAddress;
        /// <summary>
        /// Only stored and returned here; this class never reads it itself.
        /// </summary>
        public String RedirectAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _redirectAddress; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _redirectAddress = value; }
        }

        private int _timezoneOffset;
        /// <summary>
        /// Defaults to 0 and is not carried over to contexts made by CreateParallel.
        /// </summary>
        public int TimezoneOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _timezoneOffset; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _timezoneOffset = value; }
        }

        /// <summary>
        /// Each context, including each parallel one, starts with its own EmailBridge.
        /// </summary>
        private EmailBridge _emailBridge = new EmailBridge();
        public EmailBridge EmailBridge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _emailBridge; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _emailBridge = value; }
        }

        #region Stack

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushFunctionFrame(CompiledFunction function, Int32 variablesCount)
        {
            // Example: with Count 1000 the check passes and the new frame makes 1001; with Count
            // 1001 it throws, so depth never exceeds 1001.
            if (_stack.Count > MaxCallStack)
                throw new StackOverflowException("Call stack overflow. Infinite or very deep recursive calls.");
            // The new frame becomes current at once, so the callee's local reads and writes hit
            // its own slots.
            _currentFrame = new FunctionFrame(function, variablesCount);            
            _stack.Push(_currentFrame);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopFunctionFrame()
        {
            // Stack.Pop throws InvalidOperationException on an empty stack, so every pop must
            // match an earlier push.
            _stack.Pop();
            // When the last frame is popped, _currentFrame keeps referring to it, since there is
            // nothing left to peek.
            if(_stack.Count > 0)
                _currentFrame = _stack.Peek();
        }

        #endregion

        #region Value

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell GetVariableValue(Int32 variableId, Boolean local)
        {
            // Local ids index the current frame's slots; other ids go to the document, which this
            // path reads without checking that one is attached.
            if (local)
                return _currentFrame.GetVariable(variableId);
            return _document.GetVariable(variableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetVariableValue(Int32 variableId, Boolean local, Cell value)
        {
            // Writes follow the same split as GetVariableValue, so a value set with one local flag
            // is only visible when read with the same flag.
            if (local)
                _currentFrame.SetVariable(variableId, value);
            else
                _document.SetVariable(variableId, value);
        }

        #endregion

        #region Return Value

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetReturnValue(Cell value)
        {
            _returnValue = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell GetReturnValue()
        {
            return _returnValue;
        }
        #endregion

        #region Tree

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITreeArray GetArray(Int32 variableId, Boolean local)
        {
            if (local)
                return _currentFrame.GetArray(variableId);
            return _document.GetArray(variableId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITreeArray GetPrepareArray(Int32 variableId, Boolean local)
        {
            // Lazily creates and stores an empty TreeArray, so later GetArray calls for the same
            // id return this same instance; for a local id it lives only as long as the current
            // frame.
            var tree = GetArray(variableId, local);
            if (tree == null)
            {
                tree = new TreeArray();
                SetArray(variableId, local, tree);
            }
            return tree;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetArray(Int32 variableId, Boolean local, ITreeArray tree)
        {
            if (local)
                _currentFrame.SetArray(variableId, tree);
            else
                _document.SetArray(variableId, tree);
        }

        #endregion

        #region Cursor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCursor(String cursorName, ICursor cursor)
        {
            // Cursors belong to the current frame, so a cursor opened in a caller is not found by
            // name from a callee's frame.
            _currentFrame.AddCursor(cursorName, cursor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICursor GetCursor(String cursorName)
        {
            return _currentFrame.GetCursor(cursorName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCursor(String cursorName)
        {
            _currentFrame.RemoveCursor(cursorName);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<String> UnloadStackDump()
        {
            // Pops every frame, innermost first, so the list reads from the deepest call outward;
            // the stack is left empty but _currentFrame is not reset.
            var data = new List<String>();
            while (_stack.Count > 0)
            {
                FunctionFrame frame = _stack.Pop();
                data.Add(frame.Function.FullName);
            }
            return data;
        }

        #region Event

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCurrentEvent(CompiledEvent ev)
        {
            _currentEvent = ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean WithinEvent()
        {
            // A null event means code is running outside any event.
            return _currentEvent != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledEvent GetCurrentEvent()
        {
            return _currentEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearCurrentEvent()
        {
            _currentEvent = null;
        }

        #endregion

        #region Document

        public Boolean HasDocument
        {
            // Lets callers test for a document without triggering the exceptions thrown by
            // VerifyHasDocument and GetDocumentController.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _document != null; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void VerifyHasDocument(string operation)
        {
            // The operation name is placed into the message so the failing operation can be
            // identified.
            if (_document == null)
                throw new InvalidOperationException($"A document reference is required for {operation} but a session or parent context is not available. The operation cannot be performed outside an active session.");
        }

        #endregion

        #region Application

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDocument(DocumentController document)
        {
            _document = document;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DocumentController GetDocumentController()
        {
            // Unlike the members that read _document directly, this fails with an
            // InvalidOperationException when no document is attached.
            if (_document == null)
                throw new InvalidOperationException("This operation requires a session or parent context with an active document controller. No document is currently associated with this execution context.");
            return _document;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VirtualElement GetElementById(string elementId)
        {
            // Goes through GetDocumentController, so a missing document raises its
            // InvalidOperationException instead of failing inside the lookup.
            return GetDocumentController().Document.GetElementById(elementId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParameterBag CreateParameterBag(Int64 targetId)
        {
            // Like GetSessionId, Store and Retrieve, this reads _document directly without the
            // check GetDocumentController makes.
            return _document.CreateParameterBag(targetId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Random GetRandom()
        {
            // Created lazily with the default constructor; SeedRandom replaces it.
            if (this._random == null)
                this._random = new Random();
            return _random;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SeedRandom(Int32 seed)
        {
            // A new generator on every call, so seeding twice with the same value restarts the
            // same sequence.
            this._random = new Random(seed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IExecutionContext CreateParallel()
        {
            // Shares the RequestContext, and with it the system, database, debug receiver, task
            // list and semaphore, but starts with an empty stack, no document, event, HTTP
            // context, return value or random generator, and a zero timezone offset.
            return new ExecutionContext(_request, _baseUrl);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public String GetBaseUrl()
        {
            return _baseUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public String GetSessionId()
        {
            return _document.GetSessionId();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Store(String name, Cell value)
        {
            _document.Store(name, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell Retrieve(String name)
        {
            return _document.Retrieve(name);
        }

        #endregion

        #region Load Object

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 GetPackage(String packageName)
        {
            // This and the module lookups below go through the ObjectLoader, which received the
            // debug flag at construction.
            return _loader.GetPackage(packageName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledModule GetModule(Int64 packageId, String moduleName)
        {
            return _loader.GetModule(packageId, moduleName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledModule GetModule(Int64 packageId, Int64 moduleId)
        {
            return _loader.GetModule(packageId, moduleId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetModule(Int64 packageId, Int64 moduleId, out CompiledModule module)
        {
            return _loader.TryGetModule(packageId, moduleId, out module);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetModule(String packageName, String moduleName, out CompiledModule module)
        {
            return _loader.TryGetModule(packageName, moduleName, out module);
        }

        #endregion

        #region Task

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterTask(Task task)
        {
            // The list belongs to the RequestContext, so tasks registered from parallel contexts
            // all end up in the same list.
            _request.Tasks.Add(task);
        }

        #endregion

        #region Mutex

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnsureMutex()
        {
            // Discards the result: on a request with no semaphore yet, one is created already held
            // and nothing waits.
            CreateMutexIfNeeded();
        }

        /// <summary>
        /// Creates the mutex already held by the caller. Returns true when it did so,
        /// telling the caller that ownership is already held and no wait is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateMutexIfNeeded()
        {
            if (_request.Mutex == null)
            {
                // Initial count 0 with maximum 1 means the semaphore starts taken, which is how
                // the creating caller owns it without waiting.
                var mutex = new global::System.Threading.Semaphore(0, 1);
                _request.Mutex = mutex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: the first call on a request creates the semaphore at count 0 and returns at
        /// once; a second call from this or a parallel context blocks in WaitOne until ReleaseMutex
        /// brings the count to 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AcquireMutex()
        {
            // Only a caller that did not just create the mutex waits.
            if (!CreateMutexIfNeeded())
                _request.Mutex.WaitOne();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseMutex()
        {
            // Raises the count back to 1; releasing again while it is already 1 throws
            // SemaphoreFullException, because the maximum is 1. A Semaphore has no thread
            // ownership, so the release may come from another thread than the acquire.
            _request.Mutex.Release();
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReportBackgroundError(Exception e)
        {
            // The stack is unloaded before checking for handlers, so it ends empty even when
            // nothing is subscribed.
            var sd = UnloadStackDump();
            if (BackgroundError != null)
                BackgroundError(this, new BackgroundErrorEventArgs
                {
                    BackgroundException = e,
                    StackDump = sd
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<AccessGrant> StartEditing()
        {
            // Awaits the document's editing grant, so a document must already be attached.
            return await _document.StartEditing();
        }
    }
}
