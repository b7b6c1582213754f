/*
 * Checks whether a proposed new object passes validation against the current solution, reporting
 * the outcome through Success and the reason through UserErrorMessage.
 */
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class IsNameAvailable: Front.ICommand
    {
        public sealed class RequestRecord
        {
              /// <summary>
              /// Created in the constructor and never replaced, so callers fill in its properties
              /// instead of assigning a new request.
              /// </summary>
              public CreateObjectRequest ObjectInfo { get; private set; }

                public RequestRecord()
                {
                    ObjectInfo = new CreateObjectRequest();
                }
        }

        public sealed class ResponseRecord : Front.IResponse
        {
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
        }

            public RequestRecord Request { get; private set; }
            public ResponseRecord Response { get; private set; }

        public Front.IResponse GetResponse()
        {
            return Response;
        }

        internal IsNameAvailable(Front.Service service)
        {
            Request = new RequestRecord();
            Response = new ResponseRecord();
            _service = service;
        }
        readonly Front.Service _service;
        
        public void Execute()
        {
            using (Database.Interfaces.IConnection c = _service.OpenSolution())
            {
                Execute(c);
            }
        }
        void Execute(Database.Interfaces.IConnection db)
        {
            string userError;
            // Unlike the other commands, Success here is the validation result itself, so false
            // means Validate rejected the request, with userError carrying the explanation.
            Response.Success = Request.ObjectInfo.Validate(db, out userError);
            Response.UserErrorMessage = userError;
        }
    }
}
