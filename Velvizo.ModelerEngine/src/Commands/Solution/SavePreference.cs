using System;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Solution
{
  /// <summary>Saves a user preference to the solution database.</summary>
  public sealed class SavePreference : Velvizo.ModelerEngine.Front.ICommand
  {
    #region :: Fields ::

    private readonly Front.Service _service;
    private readonly RequestInfo _request = new RequestInfo();
    private readonly ResponseInfo _response = new ResponseInfo();

    #endregion //:: Fields ::

    #region :: Properties ::

    /// <summary>Request parameters.</summary>
    public RequestInfo Request
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return _request; } }

    /// <summary>Response output.</summary>
    public ResponseInfo Response
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return _response; } }

    #endregion //:: Properties ::

    #region :: Methods ::

    /// <summary>Returns the command response.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Velvizo.ModelerEngine.Front.IResponse GetResponse()
    {
      return Response;
    }//GetResponse

    /// <summary>Initializes a new instance.</summary>
    /// <param name="service">Parent service.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal SavePreference(Front.Service service) { _service = service; }//SavePreference

    /// <summary>Saves the preference.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      using (Database.Interfaces.IConnection db = _service.OpenSolution())
      {
        // The transaction is opened inside the connection so it is disposed before the connection
        // closes; nothing here calls Rollback, so if saving throws, Commit is never reached.
        using (Database.Interfaces.ITransaction tx = db.BeginTransaction())
        {
          ExecuteValidated(tx);
          // Success is set before Commit, so if Commit throws, the response already reads as
          // successful even though the caller sees the exception.
          Response.Success = true;
          tx.Commit();
        }//using transaction
      }//using connection
    }//Execute

    /// <summary>Performs the execution.</summary>
    /// <param name="tx">Transaction.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteValidated(Database.Interfaces.ITransaction tx)
    {
      // The preference is built from the request as it stands, so a null Value is passed through
      // to SaveToSolution unchanged.
      var pref = new ModelerEngine.Transport.UserPreference
        { Type = Request.PreferenceType, Value = Request.Value };
      pref.SaveToSolution(_service.Node, tx);
    }//ExecuteValidated

    #endregion //:: Methods ::

    #region :: Nested Classes ::

    /// <summary>Request parameters.</summary>
    public class RequestInfo
    {
      /// <summary>Preference type.</summary>
      public ModelerEngine.Transport.UserPreferenceType PreferenceType { get; set; }

      /// <summary>Preference value.</summary>
      public string Value { get; set; }
    }//RequestInfo

    /// <summary>Response output.</summary>
    public class ResponseInfo : Front.IResponse
    {
      /// <summary>Indicates success.</summary>
      public bool Success { get; set; }

      /// <summary>Error message for the user.</summary>
      public string UserErrorMessage { get; set; }
    }//ResponseInfo

    #endregion //:: Nested Classes ::
  }//SavePreference
}//namespace
