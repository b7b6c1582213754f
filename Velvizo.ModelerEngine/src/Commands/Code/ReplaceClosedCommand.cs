using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Code
{

    /// <summary>
    /// Command to replace a search term by a replacement term when used on the modeler.
    /// </summary>
    public sealed class ReplaceClosedCommand : ICommand
    {

        /// <summary>
        /// Returns the request object of this command.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public RequestRecord Request { [
            MethodImpl(MethodImplOptions.NoInlining)] get; [
            MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Stores the response of this command.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ResponseRecord Response { [
            MethodImpl(MethodImplOptions.NoInlining)] get; }

        /// <summary>
        /// Retrieves the current command response.
        /// </summary>
        /// <returns>
        /// The command response object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse() => Response;

        /// <summary>
        /// Occurs when replace progress makes progress.
        /// </summary>
        public event EventHandler<ReplaceProgressEventArgs> Progress;

        /// <summary>
        /// Occurs when the replace operation fails.
        /// </summary>
        public event EventHandler<ReplaceErrorEventArgs> ReplaceFail;

        /// <summary>
        /// Occurs when the replace operation completes for a document.     
        /// </summary>
        public event EventHandler<ReplaceDoneEventArgs> ReplaceDone;

        private readonly Service _service;
        private int _processed;
        private int _total;
        private bool _cancelRequest;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="service">
        /// The remote service.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ReplaceClosedCommand(Service service)
        {
            // The response exists from the start, so GetResponse never returns null, even before
            // Execute runs.
            Response = new ResponseRecord();
            _service = service;
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            // A single solution connection is shared by the listing step and every load and save
            // in the run, and it is disposed when the loop ends or stops.
            using (var db = _service.OpenSolution())
            {
                List<ListCodeObjects.DocumentPreview> objs = ListObjects(db);
                // The total is fixed before the loop, so progress can report Completed out of
                // Total, such as 3 of 10.
                _total = objs.Count;
                foreach (ListCodeObjects.DocumentPreview doc in objs)
                {
                    // Cancellation happens only between documents or before a replacement, never
                    // in the middle of a save, so each stored object is either fully updated or
                    // not changed.
                    if (_cancelRequest) break;
                    Execute(db, doc);
                }
            }
            // Success is set once the loop finishes, whether every document was visited or the run
            // was aborted.
            Response.Success = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ListCodeObjects.DocumentPreview> ListObjects(IConnection db)
        {
            var list = new ListCodeObjects(new ListCodeObjects.Parameters
            {
                CurrentDocumentId = 0,
                CurrentPackageId = Request.PackageId,
                Scope = GetScope()
            });
            // Open documents are passed along with the request, and only the Upper part of the
            // result is processed here.
            return list.GetObjectsSolution(db, Request.OpenDocs).Upper;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CodeSearchScope GetScope()
        {
            // When EntireSolution is false, the search is limited to the package given by
            // PackageId.
            if (Request.EntireSolution) return CodeSearchScope.EntireSolution;
            return CodeSearchScope.CurrentPackage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Execute(IConnection db, ListCodeObjects.DocumentPreview preview)
        {
            if (preview.Type == Velvizo.Execution.Server.Front.UserObjectType.Form) ExecuteForm(db, preview.Id);
            else ExecuteModule(db, preview.Id);
            // This counts every listed document, including those that failed to load or had no
            // matches. Progress reports show documents visited so far, not documents changed, and
            // the object being announced is not yet included.
            _processed++;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteForm(IConnection db, long id)
        {
            if (FormRecord.TryLoad(db, id, out FormRecord record))
            {
                NotifyProgress(record.PackageName, record.Name);
                // Progress is raised before the replacement, so an abort requested for this object
                // takes effect right away. Nothing is saved and nothing is counted unless at least
                // one match was replaced.
                if (!_cancelRequest && ReplaceCode(record.SourceCode, out string modified, out int count))
                {
                    if (!ExecuteForm(db, record, modified)) return;
                    AggregateCount(count);
                    NotifyDone(record.PackageName, record.Name, count);
                }
            }
        }

        /// <summary>
        /// Objects are identified to listeners as "Package.Name", the same format used in the done
        /// and failure messages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyProgress(string packageName, string name) =>
            NotifyProgress($"{packageName}.{name}");

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyProgress(string message)
        {
            var arg = new ReplaceProgressEventArgs
            {
                Completed = _processed,
                Total = _total,
                CurrentObject = message
            };
            Progress?.Invoke(this, arg);
            // A progress handler can set Abort to stop the run; the flag is checked before each
            // remaining document and again before the replacement on the current one, so the
            // object just announced is left untouched.
            if (arg.Abort) _cancelRequest = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyDone(string packageName, string name, int replacements)
        {
            var arg = new ReplaceDoneEventArgs
            {
                ObjectName = $"{packageName}.{name}",
                Replacements = replacements
            };
            ReplaceDone?.Invoke(this, arg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExecuteForm(IConnection db, FormRecord record, string modified)
        {
            // Forms are locked by FormId, while the form record itself is loaded by the preview
            // id.
            string key = ObjectRecord.GetKey(DevObjectType.Form, record.FormId);
            // The object lock is taken only for the duration of the save and is released when the
            // access object is disposed, whether or not it was acquired.
            using (LockAccess access = _service.TryLock(key))
            {
                if (access.LockAcquired)
                {
                    using (ITransaction tx = db.BeginTransaction())
                    {
                        record.SourceCode = modified;
                        record.SaveUpdateRecord(tx);
                        // The new source is kept only after Commit; disposing an uncommitted
                        // transaction leaves the stored form as it was.
                        tx.Commit();
                    }
                    return true;
                }
                // When another holder owns the lock, this object is skipped and a failure is
                // reported; the run continues with the next document.
                ReplaceFail?.Invoke(this, new ReplaceErrorEventArgs
                {
                    Message = GetErrorMessage(record.PackageName, record.Name)
                });
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetErrorMessage(string packageName, string objectName) =>
            $"Cannot lock {packageName}.{objectName} for replacement.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteModule(IConnection db, long id)
        {
            if (ModuleRecord.TryLoad(db, id, out ModuleRecord record))
            {
                NotifyProgress(record.PackageName, record.ModuleName);
                if (!_cancelRequest && ReplaceCode(record.TextCode, out string modified, out int count))
                {
                    if (!ExecuteModule(db, record, modified)) return;
                    AggregateCount(count);
                    NotifyDone(record.PackageName, record.ModuleName, count);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExecuteModule(IConnection db, ModuleRecord record, string modified)
        {
            // The lock key is built from the object kind and its id, so a form and a module with
            // the same id get different keys.
            string key = ObjectRecord.GetKey(DevObjectType.Module, record.Id);
            using (LockAccess access = _service.TryLock(key))
            {
                if (access.LockAcquired)
                {
                    using (ITransaction tx = db.BeginTransaction())
                    {
                        // Module text is stored through the compile helper by id, rather than by
                        // saving the loaded record.
                        CompileCommandHelper.StoreModuleRecord(tx, record.Id, modified);
                        tx.Commit();
                    }
                    return true;
                }
                ReplaceFail?.Invoke(this, new ReplaceErrorEventArgs
                {
                    Message = GetErrorMessage(record.PackageName, record.ModuleName)
                });
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReplaceCode(string sourceCode, out string modified, out int count)
        {
            var searcher = new LocalSearcher(new DocumentSearchParameters
            {
                Code = sourceCode,
                End = sourceCode.Length - 1,
                MatchCase = Request.MatchCase,
                MatchRegex = Request.MatchRegex,
                MatchWord = Request.MatchWord,
                Replacement = Request.Replacement,
                ReplaceMode = true,
                Start = 0,
                Term = Request.Term
            });
            // The searcher runs over the whole text, from offset 0 to Length, in replace mode,
            // with the request's case, word and regex options.
            modified = searcher.Replace(out count);
            // A count of zero means the text is unchanged, so the caller skips saving and
            // reporting for that object.
            if (count > 0) return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AggregateCount(int count)
        {
            // ReplacementCount adds up individual matches, while ReplacementFileCount counts
            // objects. For example, three matches in one form and two in one module give 5 and 2.
            Response.ReplacementCount += count;
            Response.ReplacementFileCount++;
        }

        /// <summary>
        /// Stores request information for a replace operation.
        /// </summary>
        public sealed class RequestRecord
        {

            /// <summary>
            /// Identifies the package specified in replacement.
            /// </summary>
            public long PackageId { get; set; }

            /// <summary>
            /// Indicates whether to examine the entire solution, as opposed to package only.
            /// </summary>
            public bool EntireSolution { get; set; }

            /// <summary>
            /// Specifies the term to search.
            /// </summary>
            public string Term { get; set; }

            /// <summary>
            /// Specifies whether to match the case.
            /// </summary>
            public bool MatchCase { get; set; }

            /// <summary>
            /// Specifies whether to match the whole word.
            /// </summary>
            public bool MatchWord { get; set; }

            /// <summary>
            /// Indicates whether the term is a regular expression.
            /// </summary>
            public bool MatchRegex { get; set; }

            /// <summary>
            /// Specified the replacement term.
            /// </summary>
            public string Replacement { get; set; }

            /// <summary>
            /// Lists of documents that are opened in the modeler.
            /// </summary>
            public HashSet<long> OpenDocs { get; set; }

        }

    /// <summary>
    /// Represents information for replace command response in the remote service,
    /// </summary>
    public sealed class ResponseRecord : IResponse
        {
            /* Public properties */

            /// <summary>
            /// Gets the replacement count.
            /// </summary>
            public int ReplacementCount { get; internal set; }

            /// <summary>
            /// Gets the replacement files count.
            /// </summary>
            public int ReplacementFileCount { get; internal set; }

            /// <summary>
            /// Indicates a general success or failure of the search operation.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// Stores an user error message, if any.
            /// </summary>
            public string UserErrorMessage { get; set; }

        }

    }

}
