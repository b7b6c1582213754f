/*
 * Compiles the solution's objects inside one database transaction and records when that compile
 * happened. Execute opens the solution, starts a transaction and runs ExecuteInternal.
 * ExecuteInternal first loads the last-compile event. It compares that event's stored version
 * string with the running assembly's version and chooses either a full or an incremental recompile
 * list. It then passes those ids, a database timestamp and the caller's progress handlers to a
 * CompilerBridge and compiles. Afterwards it stores the compile count, rewrites the last-compile
 * event and gathers compiler messages into the response. The event loaded by GetRecompileList is
 * the same object that SaveCompileTimestamp later saves, so the list must be built first.
 */
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Modules.Storage;
using Velvizo.ModelerEngine.Transport;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class Compile : ICommand
    {
        private readonly Service _service;
        /// <summary>
        /// Read once from the database per run; the same value is given to the CompilerBridge and
        /// saved in the last-compile event.
        /// </summary>
        private DateTime _timeStamp;
        /// <summary>
        /// Set by GetRecompileList and saved again by SaveCompileTimestamp, so it is only valid
        /// after the recompile list has been built.
        /// </summary>
        private EventRecord _lastCompileEvent;

        /// <summary>
        /// Whatever handlers are subscribed here when ExecuteInternal runs are attached to the
        /// CompilerBridge, so subscribe before calling Execute.
        /// </summary>
        public event EventHandler<ImpactStepEventArgs> CompileProgress;

        /// <summary>
        /// Defines the command request for this <see cref="ICommand"/> implementation.
        /// </summary>
        public RequestInfo Request => _request;

        private readonly RequestInfo _request;

        /// <summary>
        /// Defines the command response for this <see cref="ICommand"/> implementation.
        /// </summary>
        public ResponseInfo Response => _response;
        private readonly ResponseInfo _response;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse()
        {
            return this.Response;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Compile(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            using (IConnection c = _service.OpenSolution())
            {
                using (ITransaction tx = c.BeginTransaction())
                {
                    // If ExecuteInternal throws, control leaves the using blocks before Success is
                    // set and before Commit, so Success stays false and nothing is committed.
                    ExecuteInternal(tx);
                    Response.Success = true;
                    tx.Commit();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteInternal(ITransaction tx)
        {
            // Must run first: it loads _lastCompileEvent, which SaveCompileTimestamp later changes
            // and saves.
            IEnumerable<long> recompileList = GetRecompileList(tx);
            _timeStamp = tx.Parent.GetCurrentTimeStamp();
            CompilerBridge c = new CompilerBridge(_timeStamp);
            AddObjectsInList(recompileList, c);
            // Adds the delegate list as it stands now; adding a null event adds no handler, and
            // handlers subscribed later are not forwarded.
            c.CompileProgress += CompileProgress;
            c.Compile(tx);
            Response.CompileCount = c.Count;
            // Saving after the compile means the event records the timestamp and assembly version
            // of a compile that actually ran in this transaction.
            SaveCompileTimestamp(tx);
            CopyCompilerMessages(c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddObjectsInList(IEnumerable<long> list, CompilerBridge bridge)
        {
            foreach (long id in list)
            {
                bridge.AddObject(id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CopyCompilerMessages(CompilerBridge bridge)
        {
            foreach (CompilerBridge.ParseResult result in bridge.ParseResults)
            {
                CompileCommandHelper.CopyCompilerMessages(result.Module, Response.Messages);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveCompileTimestamp(ITransaction tx)
        {
            // Overwrites the fields of the loaded record, so the next run compares against this
            // compile's version string.
            _lastCompileEvent.EventType = SolutionDbBuilder.EventType.LastCompile;
            _lastCompileEvent.TimeStamp = _timeStamp;
            _lastCompileEvent.Data = GetVersionData();
            _lastCompileEvent.Save(tx);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetVersionData()
        {
            // The version of the assembly that contains this command, in its dotted string form;
            // comparing this string is what turns an engine upgrade into a full recompile.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<long> GetRecompileList(ITransaction tx)
        {
            _lastCompileEvent = EventRecord.Load(tx.Parent, SolutionDbBuilder.EventType.LastCompile);
            // An ordinary string comparison, so any difference in the stored version text,
            // including a missing value, counts as changed.
            bool hasVersionChanged = _lastCompileEvent.Data != GetVersionData();
            CompileListBuilder builder = new CompileListBuilder();
            // Either an explicit request or a version mismatch forces a full build; otherwise only
            // the incremental list from Build is used.
            if (Request.All | hasVersionChanged)
            {
                builder.BuildAll(tx);
            }
            else
                builder.Build(tx);
            return builder.RecompileList;
        }

        /// <summary>
        /// Messages is created in the constructor and cannot be replaced from outside, so callers
        /// can read it without checking for null.
        /// </summary>
        public class ResponseInfo : IResponse
        {
            public List<CompileErrorMessage> Messages
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _messages;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    _messages = value;
                }
            }
            private List<CompileErrorMessage> _messages;

            public int CompileCount
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _compileCount;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _compileCount = value;
                }
            }
            private int _compileCount;

            public bool Success
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _success;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _success = value;
                }
            }
            private bool _success;

            public string UserErrorMessage
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _userErrorMessage;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _userErrorMessage = value;
                }
            }
            private string _userErrorMessage;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResponseInfo()
            {
                _messages = new List<CompileErrorMessage>();
            }
        }

        public class RequestInfo
        {
            /// <summary>
            /// Defaults to false, which gives an incremental compile unless the stored version
            /// differs from the current one.
            /// </summary>
            public bool All
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _all;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _all = value;
                }
            }
            private bool _all;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RequestInfo()
            {
            }
        }
    }
}
