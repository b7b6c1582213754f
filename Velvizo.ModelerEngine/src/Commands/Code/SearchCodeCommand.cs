/*
 * Finds the next match of a search term for an editor request, walking outward from the caret and
 * wrapping around. Execute runs the current document past the caret, then the other open tabs in
 * the search direction, then stored modules and forms, then the tabs before the current one, then
 * the current document before the caret, and finally the caret position itself. The first hit
 * stops the chain and goes into the ResponseRecord. Open tabs are searched from the code the
 * request carries, while stored documents are loaded through a solution connection opened from the
 * service. Request must be set before Execute is called.
 */
using System.Collections.Generic;

using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Forms;
using Velvizo.Execution.Server.Front;


namespace Velvizo.ModelerEngine.Commands.Code
{
    public sealed class SearchCodeCommand : ICommand
    {
        public RequestRecord Request {get; set;}
        public ResponseRecord Response {get;}
        
        public IResponse GetResponse()
        {
            return Response;
        }

        /// <summary>
        /// Response is created once here, so GetResponse always returns this same record, filled by
        /// Execute.
        /// </summary>
        internal SearchCodeCommand(Service service)
        {
            Response = new ResponseRecord();
            _service = service;
        }

        /// <summary>
        /// Result is only assigned on success. On failure it keeps its initial value and only
        /// Success and the message change.
        /// </summary>
        public void Execute()
        {
            if (Find(out var r))
            {
                Response.Result = r;
                Response.Success = true;
            }
            else
            {
                Response.Success  = false;
                Response.UserErrorMessage  = "No matches were found for the term that you are searching for.";
            }
        }

        /// <summary>
        /// Each step runs only if the previous ones all returned false, because of the
        /// short-circuit ||. Each step reassigns result, so a failed step's null never outlives a
        /// later hit. The current document is split around the caret so that text after the caret
        /// (forward) is reached first and text before it last, giving wrap-around order.
        /// </summary>
        private bool Find(out GlobalSearchResult result)
        {
            return FindCurrentFirstHalf(Request.Direction, out result)
                || FindOpenDocumentsFirstHalf(out result)
                || FindSolution(out result)
                || FindOpenDocumentsSecondHalf(out result)
                || FindCurrentSecondHalf(Request.Direction, out result)
                || FindCurrentPosition(out result);
        }

        /// <summary>
        /// The range depends on the direction. With 100 characters and the selection at 40: forward
        /// gives 41..99 and backward gives 0..39. The selection start itself is excluded from both,
        /// so the currently selected match is skipped.
        /// </summary>
        private bool FindCurrentFirstHalf(SearchDirection direction, out GlobalSearchResult result)
        {
            if (direction == SearchDirection.Forward)
            {
                var end = GetCodeLength() - 1;
                return FindCurrentDocument(Request.CurrentSelectionStart + 1, end , out result);
            }
            else
            {
                return FindCurrentDocument(0, Request.CurrentSelectionStart - 1, out result);
            }
        }

        /// <summary>
        /// The range is taken from the opposite direction, but FindCurrentDocument still searches
        /// in Request.Direction. Forward with the selection at 40 searches 0..39 forward, and
        /// backward searches 41..99 backward.
        /// </summary>
        private bool FindCurrentSecondHalf(SearchDirection direction, out GlobalSearchResult result)
        {
            return FindCurrentFirstHalf(GetOppositeDirection(direction), out result);
        }

        /// <summary>
        /// This is the last resort, tried after every other range failed. It starts at the
        /// selection itself (40..99 in the example), so a lone match under the caret is still
        /// found.
        /// </summary>
        private bool FindCurrentPosition(out GlobalSearchResult result)
        {
            var end = GetCodeLength() - 1;
            return FindCurrentDocument(Request.CurrentSelectionStart, end, out result);
        }

        /// <summary>
        /// Reads the current tab's code, so CurrentTabIndex must be a valid index into OpenTabs. An
        /// empty document gives -1 as the end index.
        /// </summary>
        private int GetCodeLength()
        {
            return Request.OpenTabs[Request.CurrentTabIndex].Code.Length;
        }

        private SearchDirection GetOppositeDirection(SearchDirection direction)
        {
            if (direction == SearchDirection.Forward)
            {
                return SearchDirection.Backwards;
            }
            else
            {
                return SearchDirection.Forward;
            }
        }

        /// <summary>
        /// Hits here are reported under CurrentDocumentId rather than the tab's own ObjectId.
        /// </summary>
        private bool FindCurrentDocument(int start, int end, out GlobalSearchResult result)
        {
            var parameters = Request.Parameters;
            var code = Request.OpenTabs[Request.CurrentTabIndex].Code;

            var searcher = new LocalSearcher(new DocumentSearchParameters()
            {
                Code = code,
                Start = start,
                End = end,
                MatchCase = parameters.MatchCase,
                MatchRegex = parameters.MatchRegex,
                MatchWord = parameters.MatchWord,
                Term = parameters.Term,
            });

            if (searcher.Find(Request.Direction, out var r))
            {
                result = new GlobalSearchResult()
                {
                    ObjectId = Request.CurrentDocumentId,
                    Length = r.Length,
                    Position = r.Position,
                };
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        private bool FindOpenDocumentsFirstHalf(out GlobalSearchResult result)
        {
            if (ScopeIncludesOpenDocuments())
            {
                return FindOpenDocuments(GetOpenDocumentsFirstHalf(), out result);
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// result is set first because &amp;&amp; skips FindOpenDocuments when the scope is
        /// CurrentDocument, and an out parameter must be assigned on every path.
        /// </summary>
        private bool FindOpenDocumentsSecondHalf(out GlobalSearchResult result)
        {
            result = null;
            return ScopeIncludesOpenDocuments() && FindOpenDocuments(GetOpenDocumentsSecondHalf(), out result);
        }

        private bool ScopeIncludesOpenDocuments()
        {
            // Every scope except CurrentDocument includes the other open tabs.
            return Request.Parameters.Scope != CodeSearchScope.CurrentDocument;
        }
        
        /// <summary>
        /// These are the tabs between the current tab and the end of the list in the search
        /// direction; the current tab is never included. With 4 tabs and the current index 1:
        /// forward yields 2, 3 and backward yields 0.
        /// </summary>
        private IEnumerable<OpenTabCode> GetOpenDocumentsFirstHalf()
        {
            if (Request.Direction == SearchDirection.Forward)
            {
                for (int i = Request.CurrentTabIndex + 1; i < Request.OpenTabs.Count; i++)
                {
                    yield return Request.OpenTabs[i];
                }
            }
            else
            {
                for (int i = Request.CurrentTabIndex - 1; i >= 0; i--)
                {
                    yield return Request.OpenTabs[i];
                }
            }
        }

        /// <summary>
        /// These are the remaining tabs, wrapping around in the same direction; the current tab is
        /// again left out. With 4 tabs and the current index 1: forward yields 0 and backward
        /// yields 3, 2.
        /// </summary>
        private IEnumerable<OpenTabCode> GetOpenDocumentsSecondHalf()
        {
            if (Request.Direction == SearchDirection.Forward)
            {
                for (int i = 0; i < Request.CurrentTabIndex; i++)
                {
                    yield return Request.OpenTabs[i];
                }
            }
            else
            {
                for (int i = Request.OpenTabs.Count - 1; i > Request.CurrentTabIndex; i--)
                {
                    yield return Request.OpenTabs[i];
                }
            }
        }

        /// <summary>
        /// Under CurrentPackage scope, tabs whose PackageId differs from the request's package are
        /// skipped. The first tab that contains a match wins.
        /// </summary>
        private bool FindOpenDocuments(IEnumerable<OpenTabCode> tabs, out GlobalSearchResult result)
        {
            var onlyCurrentPackage = Request.Parameters.Scope == CodeSearchScope.CurrentPackage;
            var currentPackageId = Request.CurrentPackageId;

            foreach (var tab in tabs)
            {
                if (onlyCurrentPackage && currentPackageId != tab.PackageId)
                {
                    continue;
                }

                if (FindOpenDocument(tab, out result))
                {
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Each open tab is searched over its whole text, from 0 to its last index, in the
        /// request's direction.
        /// </summary>
        private bool FindOpenDocument(OpenTabCode tab, out GlobalSearchResult result)
        {
            var parameters = Request.Parameters;

            var searcher = new LocalSearcher(new DocumentSearchParameters()
            {
                Code = tab.Code,
                Start = 0,
                End = tab.Code.Length - 1,
                MatchCase = parameters.MatchCase,
                MatchRegex = parameters.MatchRegex,
                MatchWord = parameters.MatchWord,
                Term = parameters.Term,
            });

            if (searcher.Find(Request.Direction, out var r))
            {
                result = new GlobalSearchResult()
                {
                    ObjectId = tab.ObjectId,
                    Length = r.Length,
                    Position = r.Position,
                };
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        private bool FindSolution(out GlobalSearchResult result)
        {
            if (ScopeIncludesClosedDocuments())
            {
                return FindClosedDocuments(out result);
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Only these two scopes reach stored documents. Every other scope stops at the open tabs.
        /// </summary>
        private bool ScopeIncludesClosedDocuments()
        {
            return Request.Parameters.Scope == CodeSearchScope.CurrentPackage
                || Request.Parameters.Scope == CodeSearchScope.EntireSolution;
        }

        /// <summary>
        /// The connection lives only for this search and is disposed before the result is returned.
        /// The ids of all open tabs are handed to the query along with the scope and current ids.
        /// Upper and Lower are then searched as two halves in the order that FirstHalfDocuments and
        /// SecondHalfDocuments pick.
        /// </summary>
        private bool FindClosedDocuments(out GlobalSearchResult result)
        {
            using (var db = _service.OpenSolution())
            {
                var set = BuildOpenSet();
                var objects = GetObjectsSolution(db, set);

                return SearchDocuments(db, FirstHalfDocuments(objects), out result)
                    || SearchDocuments(db, SecondHalfDocuments(objects), out result);
            }
        }

        private ListCodeObjects.DocumentBucket GetObjectsSolution(IConnection db, HashSet<long> openDocs)
        {
            var parameters = new ListCodeObjects.Parameters()
            {
                CurrentDocumentId = Request.CurrentDocumentId,
                CurrentPackageId = Request.CurrentPackageId,
                Scope = Request.Parameters.Scope,
            };

            var query = new ListCodeObjects(parameters);
            return query.GetObjectsSolution(db, openDocs);
        }

        /// <summary>
        /// This collects the ObjectId of every entry in OpenTabs. Duplicate ids collapse into one
        /// entry.
        /// </summary>
        private HashSet<long> BuildOpenSet()
        {
            var result = new HashSet<long>();

            foreach (var tab in Request.OpenTabs)
            {
                result.Add(tab.ObjectId);
            }

            return result;
        }

        /// <summary>
        /// Forward walks Upper in its stored order. Backward walks Lower from its last element to
        /// its first.
        /// </summary>
        private IEnumerable<ListCodeObjects.DocumentPreview> FirstHalfDocuments(ListCodeObjects.DocumentBucket bucket)
        {
            if (Request.Direction == SearchDirection.Forward)
            {
                return bucket.Upper;
            }
            else
            {
                return ReverseList(bucket.Lower);
            }
        }

        /// <summary>
        /// This is the mirror of FirstHalfDocuments: forward takes Lower in order, and backward
        /// takes Upper reversed.
        /// </summary>
        private IEnumerable<ListCodeObjects.DocumentPreview> SecondHalfDocuments(ListCodeObjects.DocumentBucket bucket)
        {
            if (Request.Direction == SearchDirection.Forward)
            {
                return bucket.Lower;
            }
            else
            {
                return ReverseList(bucket.Upper);
            }
        }

        /// <summary>
        /// The list is reversed lazily by index, so it is not copied and stays unchanged. An empty
        /// list yields nothing.
        /// </summary>
        private IEnumerable<ListCodeObjects.DocumentPreview> ReverseList(List<ListCodeObjects.DocumentPreview> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                yield return list[i];
            }
        }

        /// <summary>
        /// Previews are loaded and searched one at a time, so records after the first match are
        /// never loaded.
        /// </summary>
        private bool SearchDocuments(IConnection db, IEnumerable<ListCodeObjects.DocumentPreview> previews, out GlobalSearchResult result)
        {
            result = null;
            foreach (var preview in previews)
            {
                if (SearchPreview(db, preview, out result))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any type other than Module is loaded as a form record.
        /// </summary>
        private bool SearchPreview(IConnection db, ListCodeObjects.DocumentPreview preview, out GlobalSearchResult result)
        {
            if (preview.Type == UserObjectType.Module)
            {
                return SearchModule(db, preview.Id, out result);
            }
            else
            {
                return SearchForm(db, preview.Id, out result);
            }
        }

        /// <summary>
        /// If TryLoad fails, the search counts as a miss and moves on to the next preview.
        /// </summary>
        private bool SearchModule(IConnection db, long id, out GlobalSearchResult result)
        {
            result = null;
            return ModuleRecord.TryLoad(db, id, out var r)
                && SearchInCode(id, r.TextCode, out result);
        }

        private bool SearchForm(IConnection db, long id, out GlobalSearchResult result)
        {
            result = null;
            return FormRecord.TryLoad(db, id, out var r) && SearchInCode(id, r.SourceCode, out result);
        }

        /// <summary>
        /// Unlike the open-tab searches, this one also passes the replacement text and replace mode
        /// to the searcher. The hit is reported under the stored object's id.
        /// </summary>
        private bool SearchInCode(long id, string code, out GlobalSearchResult result)
        {
            var searcher = new LocalSearcher(new DocumentSearchParameters()
            {
                Code = code,
                Start = 0,
                End = code.Length - 1,
                MatchCase = Request.Parameters.MatchCase,
                MatchRegex = Request.Parameters.MatchRegex,
                MatchWord = Request.Parameters.MatchWord,
                Replacement = Request.Parameters.Replacement,
                ReplaceMode = Request.Parameters.ReplaceMode,
                Term = Request.Parameters.Term,
            });

            if (searcher.Find(Request.Direction, out var r))
            {
                result = new GlobalSearchResult()
                {
                    Length = r.Length,
                    Position = r.Position,
                    ObjectId = id,
                };
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// CurrentSelectionStart is a character offset into the current tab's code. CurrentTabIndex
        /// selects that tab within OpenTabs.
        /// </summary>
        public sealed class RequestRecord
        {
            public GeneralSearchParameters Parameters {get; set;}
            public long CurrentPackageId {get; set;}
            public long CurrentDocumentId {get; set;}
            public int CurrentSelectionStart {get; set;}
            public List<OpenTabCode> OpenTabs {get; set;}
            public int CurrentTabIndex {get; set;}
            public SearchDirection Direction {get; set;}
        }

        public sealed class ResponseRecord : IResponse
        {
            public GlobalSearchResult Result {get; internal set;}
            public bool Success {get; set;}
            public string UserErrorMessage {get; set;}
        }

        /// <summary>
        /// This is only used by FindClosedDocuments to open a solution connection.
        /// </summary>
        private readonly Service _service;
    }
}
