/*
 * Reads one style by id. Execute opens the solution without a transaction and checks through
 * ModifyStyle.StyleExists that the id refers to an existing style. Only then does StyleReader
 * build the CssStyle returned in Response. If the check fails, Style stays unset and Success is
 * false with the check's message.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Styles;

namespace Velvizo.ModelerEngine.Commands.Styles
{
    /// <summary>Loads a style from the solution.</summary>
    public sealed class LoadStyle : ICommand
    {
        private readonly Service _service;

        public RequestInfo Request { get; } = new RequestInfo();
        public ResponseInfo Response { get; } = new ResponseInfo();

        public IResponse GetResponse()
        {
            return Response;
        }

        internal LoadStyle(Service service)
        {
            _service = service;
        }

        public void Execute()
        {
            // Only reads happen here, so no transaction is opened or committed.
            using (var db = _service.OpenSolution())
            {
                if (ValidateRequest(db, out var errorMessage))
                {
                    var reader = new StyleReader();
                    Response.Style = reader.ReadFromSolution(db, Request.StyleId);
                    Response.Success = true;
                }
                else
                {
                    Response.Success = false;
                    Response.UserErrorMessage = errorMessage;
                }
            }
        }

        private bool ValidateRequest(IConnection db, out string errorMessage)
        {
            // StyleExists must assign errorMessage as an out parameter, so no default is needed
            // here.
            return ModifyStyle.StyleExists(db, Request.StyleId, out errorMessage);
        }

        public class RequestInfo
        {
            public long StyleId { get; set; }
        }

        public class ResponseInfo : IResponse
        {
            public CssStyle Style { get; set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
        }
    }
}
