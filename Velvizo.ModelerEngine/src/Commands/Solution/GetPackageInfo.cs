/*
 * Returns the stored record of one package, chosen by Request.PackageId, by opening a solution
 * connection and delegating the read to PackageRecord.ReadFromSolution.
 */
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class GetPackageInfo : Front.ICommand
    {
        public class RequestInfo
        {
            /// <summary>
            /// Set by the caller before Execute; it is passed unchanged as the package key.
            /// </summary>
            public long PackageId { get; set; }
        }

        readonly RequestInfo _requestInfo = new RequestInfo();

        public class ResponseInfo : Front.IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
            public PackageRecord PackageRecord { get; set; }
        }
        readonly ResponseInfo _responseInfo = new ResponseInfo();

        public RequestInfo Request
        {
            get { return _requestInfo; }
        }
        public ResponseInfo Response
        {
            get { return _responseInfo; }
        }

        public Front.IResponse GetResponse()
        {
            return Response;
        }

        internal GetPackageInfo(Front.Service service)
        {
            _service = service;
        }
        readonly Front.Service _service;

        public void Execute()
        {
            using (var c = _service.OpenSolution())
            {
                // Success is assigned only after the read returns, so if ReadFromSolution throws,
                // the connection is still disposed and Success keeps its default false.
                Response.PackageRecord = PackageRecord.ReadFromSolution(
                                               c, Request.PackageId);
                Response.Success = true;
            }
        }
    }
}
