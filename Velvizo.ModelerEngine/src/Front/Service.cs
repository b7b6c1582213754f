/*
 * Keeps one user's session against a platform node. Login runs the master Login command and keeps
 * the adapter and master database name it returns; LoginSolution then runs OpenSolution and
 * records the solution id, its name and a new lock table. OpenMaster, OpenSolution and TryLock
 * read that stored state, so they depend on the matching login having run first. Every command
 * goes through ExecuteAndCatchInternal, which turns a thrown exception into a failed response, so
 * callers check Success and UserErrorMessage instead of catching. UpdateSolutionRequest events
 * raised by an OpenSolution command are re-raised with the service as sender.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Master;
using Velvizo.ModelerEngine.Node;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

#nullable enable

namespace Velvizo.ModelerEngine.Front
{
    internal sealed class Service
      : IService, IDisposable
    {
        private readonly IPlatformNode _node;
        /// <summary>
        /// Null until LoginSolution succeeds; TryLock dereferences it with the null-forgiving
        /// operator, so locking needs an opened solution.
        /// </summary>
        private ServiceLocks? _locks;
        /// <summary>
        /// Set by ExecuteLogin and read by OpenMaster to name the database to open.
        /// </summary>
        private string? _masterName;
        /// <summary>
        /// Set by a successful LoginSolution, cleared by CloseSolution, read by OpenSolution.
        /// </summary>
        private string? _solutionName;
        /// <summary>
        /// Backing delegate for UpdateSolutionRequest; the accessors change it only through
        /// compare-exchange loops, never by plain assignment.
        /// </summary>
        private EventHandler<UpdateSolutionEventArgs>? _updateSolutionRequest;
        private readonly Factory _commandFactory;

        public IPlatformNode Node
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
              => this._node;
        }

        public event EventHandler<UpdateSolutionEventArgs>? UpdateSolutionRequest
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Delegates are immutable, so each pass builds a new combined delegate from a
                // snapshot and swaps it in only if the field still holds that snapshot; if another
                // thread changed it meanwhile, CompareExchange returns the newer value and the
                // loop retries with it.
                EventHandler<UpdateSolutionEventArgs>? cmp = this._updateSolutionRequest;
                EventHandler<UpdateSolutionEventArgs>? obj;
                do
                {
                    obj = cmp;
                    var val = (EventHandler<UpdateSolutionEventArgs>?)Delegate.Combine(obj, value);
                    cmp = System.Threading.Interlocked.CompareExchange(ref this._updateSolutionRequest, val, obj);
                }
                while (object.ReferenceEquals(cmp, obj) == false);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler<UpdateSolutionEventArgs>? cmp = this._updateSolutionRequest;
                EventHandler<UpdateSolutionEventArgs>? obj;
                do
                {
                    obj = cmp;
                    // Delegate.Remove returns null once the last handler is gone, leaving the
                    // field null so Cmd_UpdateSolutionRequest invokes nothing.
                    var val = (EventHandler<UpdateSolutionEventArgs>?)Delegate.Remove(obj, value);
                    cmp = System.Threading.Interlocked.CompareExchange(ref this._updateSolutionRequest, val, obj);
                }
                while (object.ReferenceEquals(cmp, obj) == false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Service(IPlatformNode node)
        {
            this._node   = node;
            // The factory receives this service so the commands it builds can reach the session
            // state.
            this._commandFactory = new Factory(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Login(out string errorMessage)
        {
            // A non-null Adapter is what marks the session as logged in.
            if (this.Adapter is not null)
            {
                errorMessage = "Already logged in.";
                return false;
            }

            return this.ExecuteLogin(out errorMessage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExecuteLogin(out string error)
        {
            var cmd = new Velvizo.ModelerEngine.Commands.Master.Login(this.Node);
            // Exceptions from the command are caught into its response, so the response fields
            // read below exist whether or not the login worked.
            this.ExecuteDebug(cmd);

            // The Adapter set here is the one later Login calls check for non-null.
            this.Adapter = cmd.Response.Adapter;
            this._masterName = cmd.Response.MasterName;
            error = cmd.Response.UserErrorMessage;

            return cmd.Response.Success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Logout()
        {
            this.CloseSolution();
            // CloseSolution runs first so solution state is cleared before the adapter goes away.
            this.Adapter = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Logout();

            // Locks are released on Dispose or when another solution opens; Logout and CloseSolution leave them in place.
            if (this._locks is not null)
            {
                this._locks.Dispose();
                this._locks = null;
            }
        }

        public Factory CommandFactory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
              => this._commandFactory;
        }

        /// <summary>
        /// Needs a prior Login, since both the adapter and the master name come from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal IConnection OpenMaster()
          => this.Adapter!.OpenDatabase(this._masterName!);

        /// <summary>
        /// Written only by ExecuteLogin and Logout.
        /// </summary>
        internal IAdapter? Adapter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LoginSolution(long solutionId, out string errorMessage)
        {
            // A positive id means a solution is open; CloseSolution resets it to 0.
            if (this.CurrentSolutionId > 0)
            {
                errorMessage = "Solution already connected.";
                return false;
            }

            // LOGIN Solution
            var cmp = new OpenSolution(this);
            cmp.Request.SolutionId = solutionId;

            // Handlers are attached before execution so events raised while the command runs reach
            // this service's subscribers.
            this.ConnectEventsOpenSolution(cmp);
            this.ExecuteDebug(cmp);

            if (cmp.Response.Success)
            {
                // State changes only on success; a failed open leaves the previous name and lock
                // table as they were.
                this.CurrentSolutionId = solutionId;
                this._solutionName = cmp.Response.SolutionName;
                // A fresh lock table per opened solution; any previous one is disposed before
                // being replaced.
                this._locks?.Dispose();
                this._locks = new ServiceLocks(this);

                errorMessage = "";
                return true;
            }

            errorMessage = cmp.Response.UserErrorMessage;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ConnectEventsOpenSolution(OpenSolution cmd)
          => cmd.UpdateSolutionRequest += this.Cmd_UpdateSolutionRequest;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Cmd_UpdateSolutionRequest(object? sender, UpdateSolutionEventArgs e)
          => this._updateSolutionRequest?.Invoke(this, e);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal IConnection OpenSolution()
          => this.Adapter!.OpenDatabase(this._solutionName!);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecuteDebug(ICommand cmd)
          => ExecuteDebugInternal(cmd);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ExecuteDebug(IAsyncCommand cmd)
          => await ExecuteDebugInternal(cmd);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecuteAndCatch(ICommand cmd)
          => ExecuteAndCatchInternal(cmd);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ExecuteDebugInternal(ICommand cmd)
          => ExecuteAndCatchInternal(cmd);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task ExecuteDebugInternal(IAsyncCommand cmd)
          => await ExecuteAndCatchInternal(cmd);

        /// <summary>
        /// Any exception is caught and written into the command's response: a UserException("Name
        /// too long") leaves Success false and UserErrorMessage "Name too long". An exception
        /// thrown by GetResponse itself is not caught.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ExecuteAndCatchInternal(ICommand cmd)
        {
            try
            {
                cmd.Execute();
            }
            catch (Exception exc)
            {
                var resp = cmd.GetResponse();
                resp.Success          = false;
                resp.UserErrorMessage = exc.Message;
            }
        }

        /// <summary>
        /// Awaiting inside the try means a faulted task is caught here too, not only a synchronous
        /// throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static async Task ExecuteAndCatchInternal(IAsyncCommand cmd)
        {
            try
            {
                await cmd.Execute();
            }
            catch (Exception exc)
            {
                var resp = cmd.GetResponse();
                resp.Success          = false;
                resp.UserErrorMessage = exc.Message;
            }
        }

        /// <summary>
        /// 0 when no solution is open.
        /// </summary>
        public long CurrentSolutionId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Fixed limit of 8, set by no state.
        /// </summary>
        public int MaxLenIds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 8;
        }

        public int MaxLenNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 30;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LockAccess TryLock(DevObjectType type, long id)
        {
            var key = ObjectRecord.GetKey(type, id);
            return this.TryLock(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LockAccess TryLock(string key)
          => this._locks!.TryLock(key);

        /// <summary>
        /// Clears only the solution id and name; the adapter and the lock table stay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseSolution()
        {
            this.CurrentSolutionId = 0;
            this._solutionName     = null;
        }
    }

    /// <summary>
    /// A plain Exception subclass with no extra state; ExecuteAndCatchInternal treats it like any
    /// other exception and passes its message on.
    /// </summary>
    [Serializable]
    public class UserException : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserException()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserException(string message)
          : base(message)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserException(string message, Exception inner)
          : base(message, inner)
        {
        }
    }
}
