/*
 * Reads one environment record by Request.EnvironmentId and returns it in Response.Environment.
 * Execute opens a master connection for this single read, uses no transaction, and disposes the
 * connection afterwards.
 */
using Velvizo.ModelerEngine.Transport;
using Velvizo.Database.Interfaces;
using Velvizo.Database;
using Velvizo.ModelerEngine.Front;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Master
{
  public sealed class GetEnvironmentInfo : ICommand
  {
    #region Inner types

    public class RequestInfo
    {
      public long EnvironmentId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public class ResponseInfo : IResponse
    {
      public bool Success { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public string UserErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      /// <summary>
      /// The internal setter lets callers outside the assembly read Environment while only code in
      /// this assembly, such as Execute, fills it.
      /// </summary>
      public EnvironmentRecord Environment { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] internal set; }
    }

    #endregion

    private readonly Service _service;
    private readonly RequestInfo _request;
    private readonly ResponseInfo _response;

    public RequestInfo Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return _request; } }

    public ResponseInfo Response { [MethodImpl(MethodImplOptions.NoInlining)] get { return _response; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IResponse GetResponse()
    {
      return Response;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal GetEnvironmentInfo(Service service)
    {
      // The response is created once, so repeated Execute calls overwrite Environment and Success
      // on the same object.
      _request = new RequestInfo();
      _response = new ResponseInfo();
      _service = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      using (IConnection connection = _service.OpenMaster())
      {
        // Success becomes true only after ReadFromMaster returns. An exception from the read
        // leaves Success unchanged, and UserErrorMessage is never assigned here.
        Response.Environment = EnvironmentRecord.ReadFromMaster(connection, Request.EnvironmentId);
        Response.Success = true;
      }
    }
  }
}
