/*
 * Runs a replace-all over a batch of in-memory documents and reports what changed. A caller sets
 * Request, calls Execute, then reads the result through Response or GetResponse. Execute rejects a
 * null or empty search term by setting a user error message, leaving Success false. Otherwise it
 * passes each document in Request.Code through a LocalSearcher over its whole text. Only documents
 * with at least one replacement are copied into Response.Code, and the totals are summed across
 * all of them. The response is built once in the constructor and never cleared, so running Execute
 * again adds to the earlier results.
 */
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Front;

using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Code
{
    public sealed class ReplaceOpenCommand
        : ICommand
    {
        /// <summary>
        /// Text placed in UserErrorMessage when the search term is null or empty.
        /// </summary>
        internal const string SearchTermCannotBeEmpty
            = "Search term cannot be empty.";
        
        private RequestRecord request;

        /// <summary>
        /// Created once per command, so every Execute call writes into the same response object.
        /// </summary>
        private readonly ResponseRecord response;
        
        public RequestRecord Request
        {
            get
            {
                return request;
            }
            set
            {
                request = value;
            }
        }
        
        public ResponseRecord Response
        {
            get
            {
                return response;
            }
        }
        
        public ReplaceOpenCommand()
        {
            response = new ResponseRecord();
        }
        
        public IResponse GetResponse()
        {
            return Response;
        }
        
        public void Execute()
        {
            // A term made only of spaces is not empty and goes on to the search.
            if (string.IsNullOrEmpty(Request.Term))
            {
                Response.UserErrorMessage
                    = SearchTermCannotBeEmpty;
                return;
            }
            ExecuteValid();
            // Success is set only after all documents are processed, so an empty Code dictionary
            // still succeeds, with zero counts.
            Response.Success = true;
        }
        
        private void ExecuteValid()
        {
            foreach (var o in Request.Code)
            {
                Execute(o.Key, o.Value);
            }
        }
        
        /// <summary>
        /// Searches one document from its first to its last character and records the result only
        /// if something changed.
        /// </summary>
        private void Execute(
            long id,
            string code)
        {
            // End is Length - 1, so a 10-character document is searched over positions 0 to 9. An
            // empty document gives an End of -1.
            var searcher
                = new LocalSearcher(
                    new DocumentSearchParameters
                    {
                        Code = code,
                        Start = 0,
                        End = code.Length - 1,
                        MatchCase = Request.MatchCase,
                        MatchRegex = Request.MatchRegex,
                        MatchWord = Request.MatchWord,
                        Term = Request.Term,
                        Replacement = Request.Replacement,
                    });
            // Replace returns the rewritten text and reports the number of replacements through
            // count.
            var replacementResult = searcher.Replace(out int count);
            
            // Documents with no matches are left out, so ReplacedFileCount always equals the
            // number of entries added to Response.Code. For example, three documents with 2, 0 and
            // 5 matches give ReplacementCount 7, ReplacedFileCount 2 and two entries.
            if (count > 0)
            {
                Response.ReplacementCount += count;
                Response.ReplacedFileCount += 1;
                // Ids come from the keys of Request.Code, so each id appears at most once within a
                // single run.
                Response.Code.Add(id, replacementResult);
            }
        }
        
        /// <summary>
        /// A plain settable input bag. Code is not initialized here, so the caller must supply the
        /// dictionary before Execute.
        /// </summary>
        public sealed class RequestRecord
        {
            private string term;
            private bool matchCase;
            private bool matchWord;
            private bool matchRegex;
            private string replacement;
            
            private Dictionary<
                    long,
                    string> code;
            
            public string Term
            {
                get
                {
                    return term;
                }
                set
                {
                    term = value;
                }
            }
            
            public bool MatchCase
            {
                get
                {
                    return matchCase;
                }
                set
                {
                    matchCase = value;
                }
            }
            
            public bool MatchWord
            {
                get
                {
                    return matchWord;
                }
                set
                {
                    matchWord = value;
                }
            }
            
            public bool MatchRegex
            {
                get
                {
                    return matchRegex;
                }
                set
                {
                    matchRegex = value;
                }
            }
            
            public string Replacement
            {
                get
                {
                    return replacement;
                }
                set
                {
                    replacement = value;
                }
            }
            
            /// <summary>
            /// Code by document ID that will be searched.
            /// </summary>
            public Dictionary<
                    long,
                        string> Code
            {
                get
                {
                    return code;
                }
                set
                {
                    code = value;
                }
            }
        }
        
        /// <summary>
        /// Output of a run. The counts can be set only inside this assembly, and Code is exposed
        /// without a setter.
        /// </summary>
        public sealed class ResponseRecord
            : IResponse
        {
            private int replacementCount;
            private int replacedFileCount;

            private readonly Dictionary<
                    long,
                    string> code;
            
            private bool success;
            private string userErrorMessage;
            
            public int ReplacementCount
            {
                get
                {
                    return replacementCount;
                }
                // Kept internal so that only the command adjusts the totals while outside code can
                // read them.
                internal set
                {
                    replacementCount = value;
                }
            }

            public int ReplacedFileCount
            {
                get
                {
                    return replacedFileCount;
                }
                internal set
                {
                    replacedFileCount = value;
                }
            }
            
            public Dictionary<
                    long,
                    string> Code
            {
                get
                {
                    return code;
                }
            }
            
            public bool Success
            {
                get
                {
                    return success;
                }
                set
                {
                    success = value;
                }
            }
            
            public string UserErrorMessage
            {
                get
                {
                    return userErrorMessage;
                }
                set
                {
                    userErrorMessage = value;
                }
            }
        
            public ResponseRecord()
            {
                // Created in the constructor, so Code is never null, even when nothing was
                // replaced.
                code = new Dictionary<
                        long,
                        string>();
            }
        }
    }
}
