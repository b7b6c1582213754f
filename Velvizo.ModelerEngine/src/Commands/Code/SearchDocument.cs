/*
 * Command that runs a local document search with the request's parameters and stores the results
 * in its response.
 */
using System.Collections.Generic;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Front;

namespace Velvizo.ModelerEngine.Commands.Code
{
    public sealed class SearchDocument : ICommand
    {
        private readonly RequestRecord _request;
        private readonly ResponseRecord _response;

        public RequestRecord Request => _request;

        public ResponseRecord Response => _response;

        public IResponse GetResponse()
        {
            return Response;
        }
        
        public void Execute()
        {
            // Request.Parameters must be assigned before Execute, since the command passes it
            // straight to the searcher.
            var searcher = new LocalSearcher(Request.Parameters);
            Response.Results = searcher.Search();
            // Success is set only after Search returns, so an exception leaves it false.
            Response.Success = true;
        }

        public SearchDocument()
        {
            _request = new RequestRecord();
            _response = new ResponseRecord();
        }

        public sealed class RequestRecord
        {
            public DocumentSearchParameters Parameters { get; set; }
        }

        public sealed class ResponseRecord : IResponse
        {
            /// <summary>
            /// Set only inside this assembly, here by Execute.
            /// </summary>
            public IEnumerable<SearchResult> Results { get; internal set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
        }
    }
}
