/*
 * Runs the event collector over the request's code text and returns the dictionary it builds,
 * without opening the solution database.
 */
using Velvizo.Execution.Lexing;
using Velvizo.ModelerEngine.Front;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Forms
{
  public sealed class GetEventLineNumbers : ICommand
  {
    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();

    public IResponse GetResponse()
    {
      return Response;
    }

    internal GetEventLineNumbers()
    {
    }

    /// <summary>
    /// There is no validation or error path. Success is set whenever CollectEvents returns, and
    /// Request.Code is passed on unchanged even when null.
    /// </summary>
    public void Execute()
    {
      var collector = new EventCollector(Request.Code);
      Response.EventLineNumbers = collector.CollectEvents();
      Response.Success = true;
    }

    public class RequestInfo
    {
      public string Code { get; set; }
    }

    public class ResponseInfo : IResponse
    {
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
      public IDictionary<string, int> EventLineNumbers { get; set; }
    }
  }
}
