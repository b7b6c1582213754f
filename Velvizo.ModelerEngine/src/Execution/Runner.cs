/*
 * Runs a compiled system through a Launcher built from RunnerParameters and relays what the
 * launcher produces to callers. LaunchBackground stores an optional parent form, then calls
 * RunAndCatch directly and waits for its result. An exception result is recorded in ErrorFound,
 * ErrorMessage and StackDump rather than thrown. Debug values and array trees arrive through the
 * IDebugReceiver methods and are raised on DebugMessage, marshalled onto the parent form's thread
 * when it requires invoking. StopExecution, ModifyLatency, GetLaunchAddress and GetConnections use
 * the launcher that Run creates, so they depend on a prior launch.
 */
using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Node;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;

namespace Velvizo.ModelerEngine.Execution
{
    public sealed class Runner : IBucketRunner, Velvizo.Execution.Running.IDebugReceiver, IDisposable
    {
        private readonly RunnerParameters _parameters;
        private IRunnerForm _parent;
        private bool _errorFound;
        private string _errorMessage;
        private List<string> _stackDump;
        public delegate void DebugMessageDelegate(object sender, IDebugMessage message);
        private delegate void SendDebugValueDelegate(Cell value);
        private delegate void SendDebugArrayDelegate(TreeArray tree);
        public DebugMessageDelegate DebugMessage;
        private EventHandler<RequestObjectEventArgs> _requestObject;
        private Launcher _launcher;

        public bool ErrorFound
        {
            get { return _errorFound; }
            private set { _errorFound = value; }
        }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set { _errorMessage = value; }
        }
        public List<string> StackDump
        {
            get { return _stackDump; }
            private set { _stackDump = value; }
        }

        /// <summary>
        /// Handlers are combined or removed against a snapshot, and the result is published only if
        /// _requestObject still holds that snapshot. Otherwise the loop retries with the newer
        /// value, so concurrent subscribers do not overwrite each other's changes.
        /// </summary>
        public event EventHandler<RequestObjectEventArgs> RequestObject
        {
            add
            {
                EventHandler<RequestObjectEventArgs> handler;
                var newHandler = _requestObject;
                do
                {
                    handler = newHandler;
                    EventHandler<RequestObjectEventArgs> combined = (EventHandler<RequestObjectEventArgs>)Delegate.Combine(handler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(ref _requestObject, combined, handler);
                } while (newHandler != handler);
            }
            remove
            {
                EventHandler<RequestObjectEventArgs> handler;
                var newHandler = _requestObject;
                do
                {
                    handler = newHandler;
                    EventHandler<RequestObjectEventArgs> combined = (EventHandler<RequestObjectEventArgs>)Delegate.Remove(handler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(ref _requestObject, combined, handler);
                } while (newHandler != handler);
            }
        }

        /// <summary>
        /// Only stores the parameters; nothing runs until LaunchBackground.
        /// </summary>
        internal Runner(RunnerParameters parameters)
        {
            _parameters = parameters;
        }
        public IAdapter EnvironmentAdapter { get { return _parameters.EnvironmentAdapter; } }
        public DatabaseAdapterType AdapterType { get { return _parameters.AdapterType; } }
        public string DatabaseName { get { return _parameters.DatabaseName; } }
        public void LaunchBackground(IRunnerForm parent)
        {
            // The parent is stored before Run because debug callbacks during the run read it to
            // decide whether to marshal.
            _parent = parent;
            Run();
        }
        public void LaunchBackground()
        {
            // With no parent, debug messages are raised on whichever thread makes the callback.
            LaunchBackground(null);
        }
        private void Run()
        {
            _launcher = new Launcher(new Launcher.Parameters()
            {
                Node = _parameters.Node,
                BaseURL = _parameters.BaseURL,
                Adapter = _parameters.EnvironmentAdapter,
                DatabaseName = _parameters.DatabaseName,
                Delay = _parameters.Delay,
                DebugMode = _parameters.DebugMode,
                ObjectId = _parameters.ObjectId,
                ObjectName = _parameters.ObjectName,
                PackageId = _parameters.PackageId,
                PackageName = _parameters.PackageName,
                Prefix = _parameters.Prefix,
                Receiver = this,
                System = _parameters.StubSystem
            });
            // Subscribed before RunAndCatch so that object requests made during the run reach this
            // runner.
            _launcher.RequestObject += new EventHandler<RequestObjectEventArgs>(RequestObjectHandler);
            var runResult = _launcher.RunAndCatch();
            // Only the Exception result type is recorded; any other result leaves the error
            // properties as they were. The launcher is kept for later stop, latency and address
            // calls.
            if (runResult.ResultType == ExecutionResultType.Exception)
            {
                ErrorFound = true;
                ErrorMessage = runResult.ErrorMessage;
                StackDump = runResult.StackDump;
            }
        }

        public CompiledSystem StubSystem
        {
            get { return _parameters.StubSystem; }
        }
        internal void RequestObjectHandler(object sender, RequestObjectEventArgs e)
        {
            // Skips raising when nothing is subscribed and passes the runner, not the launcher, as
            // sender.
            _requestObject?.Invoke(this, e);
        }
        public void StopExecution()
        {
            _launcher.StopExecution();
        }
        public void DebugValue(Cell value) {
            // Without a DebugMessage subscriber the value is dropped before any marshalling
            // happens.
            if (DebugMessage != null)
            {
                SendDebugMessage(value);
            }
        }
        private void SendDebugMessage(Cell value) {
            // When the parent's thread differs, the method calls itself through Invoke on that
            // thread. There InvokeRequired is false, so the else branch raises the event.
            if (_parent != null && _parent.InvokeRequired) {
                var invoker = new SendDebugValueDelegate(SendDebugMessage);
                _parent.Invoke(invoker, new object[] {value});
            } else
                DebugMessage(this, new DebugValueEventArgs(value));
        }
        public void DebugReference(TreeArray tree) {
            // Unlike DebugValue, the subscriber check comes only after marshalling, so the call is
            // invoked onto the parent thread even when nothing is subscribed.
            if (_parent != null && _parent.InvokeRequired) {
                var invoker = new SendDebugArrayDelegate(DebugReference);
                _parent.Invoke(invoker, new object[] {tree});
            } else if (DebugMessage != null)
                DebugMessage(this, new DebugReferenceEventArgs(tree));
        }
        public void ModifyLatency(int milliseconds) {
            _launcher.ModifyLatency(milliseconds);
        }
        public void Dispose()
        {
            // Clearing the field makes a second Dispose do nothing.
            if (_launcher != null)
            {
                _launcher.Dispose();
                _launcher = null;
            }
        }
        public string GetLaunchAddress()
        {
            return _launcher.GetAddress();
        }
        internal Connections GetConnections()
        {
            return _launcher.GetConnections();
        }
    }

    /// <summary>
    /// Carries the settings that Run copies into Launcher.Parameters. AdapterType is exposed by the
    /// runner but is not passed to the launcher.
    /// </summary>
    internal sealed class RunnerParameters
    {
        public IExecutionNode Node { get; set; }
        public CompiledSystem StubSystem { get; set; }
        public DatabaseAdapterType AdapterType { get; set; }
        public IAdapter EnvironmentAdapter { get; set; }
        public string DatabaseName { get; set; }
        public long ObjectId { get; set; }
        public string BaseURL { get; set; }
        public string Prefix { get; set; }
        public string ObjectName { get; set; }
        public long PackageId { get; set; }
        public string PackageName { get; set; }
        public int Delay { get; internal set; }
        public bool DebugMode { get; internal set; }
    }
}
