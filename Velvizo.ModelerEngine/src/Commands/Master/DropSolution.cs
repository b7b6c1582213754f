/*
 * Deletes a solution. It first checks that the solution exists and has no environments, then drops
 * the solution's physical database and removes its record. Execute opens a master connection and
 * one transaction. It runs validation and the drop through ExecuteInternal, copies the outcome
 * into Response, and then commits on success or rolls back on failure. Set Request.SolutionId
 * before calling Execute, and read Response afterwards through GetResponse.
 */
using Velvizo.ModelerEngine.Transport;
using Velvizo.Database.Interfaces;
using Velvizo.Database;
using Velvizo.ModelerEngine.Front;
using Velvizo.Extensibility.Operation;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Master
{
  public sealed class DropSolution : ICommand
  {
    #region Inner types

    public sealed class RequestInfo
    {
      public long SolutionId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public sealed class ResponseInfo : IResponse
    {
      public bool Success { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public string UserErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    #endregion

    private readonly RequestInfo _request;
    /// <summary>
    /// Request and response are created once in the constructor, and each Execute overwrites both
    /// response fields on the same object.
    /// </summary>
    private readonly ResponseInfo _response;
    private readonly Service _service;

    public RequestInfo Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return _request; } }

    public ResponseInfo Response { [MethodImpl(MethodImplOptions.NoInlining)] get { return _response; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal DropSolution(Service service)
    {      
      _request = new RequestInfo();
      _response = new ResponseInfo();
      _service = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      using (IConnection connection = _service.OpenMaster())
      {
        using (ITransaction tx = connection.BeginTransaction())
        {
          string errorMessage;
          // On success ValidateRequest sets errorMessage to an empty string, so UserErrorMessage
          // is empty rather than null when Success is true.
          Response.Success = ExecuteInternal(tx, out errorMessage);
          Response.UserErrorMessage = errorMessage;

          // Commit is reached only after the drop steps return. An exception from either step
          // skips both Commit and Rollback and propagates out of the using blocks.
          if (Response.Success)
            tx.Commit();
          else
            tx.Rollback();
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ExecuteInternal(ITransaction tx, out string errorMessage)
    {
      SolutionInfo solutionInfo = null;

      // solutionInfo is used only when validation passes. When the lookup found nothing it is
      // null.
      if (ValidateRequest(tx, out solutionInfo, out errorMessage))
      {
        ExecuteValidated(tx, solutionInfo);
        return true;
      }
      else
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteValidated(ITransaction tx, SolutionInfo solutionInfo)
    {
      // The database is identified by the solution name read during validation, not by the id. It
      // is dropped through the service adapter, not through tx, before the record delete.
      DropPhysicalDatabase(solutionInfo.Name);
      DropSolutionRecord(tx);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropPhysicalDatabase(string name)
    {
      _service.Adapter.DropDatabase(name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropSolutionRecord(ITransaction tx)
    {
      const long tableId = 2;

      ITable table = tx.GetTable(tableId);
      // The delete matches rows of the table whose field 1 equals Request.SolutionId. The long is
      // stored as a Cell through an implicit conversion.
      var dict = new Dictionary<int, Cell>
      {
        { 1, Request.SolutionId }
      };
      table.Editor.Delete(dict);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ValidateRequest(ITransaction tx, out SolutionInfo solutionInfo, out string errorMessage)
    {
      // A null result means no solution has this id, and validation stops before the environment
      // check runs.
      solutionInfo = SolutionInfo.GetFromMaster(tx.Parent, Request.SolutionId);

      if (solutionInfo == null)
      {
        errorMessage = L10nStrings.SolutionInfo_NotFound;
        return false;
      }

      if (SolutionHasEnvironments(tx))
      {
        errorMessage = L10nStrings.ErrorMessage_CannotDeleteSolutionWithEnvironments;
        return false;
      }

      errorMessage = "";
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SolutionHasEnvironments(ITransaction tx)
    {
      const long tableId = 3;

      bool hasEnvironments;
      // Rows are filtered on field 3 equal to SolutionId. Only whether Next finds a first row
      // matters, so its result is kept and the cursor is disposed.
      using (var cursor = tx.Parent.CreateCursor(tableId, 1, 1))
      {
        cursor.Specs.AddField(1);
        cursor.Specs.AddEqualCondition(3, Request.SolutionId);
        cursor.Open();
        hasEnvironments = cursor.Next();
      }

      return hasEnvironments;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IResponse GetResponse()
    {
      return Response;
    }
  }
}
