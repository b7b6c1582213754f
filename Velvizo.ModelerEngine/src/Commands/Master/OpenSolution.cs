/*
 * Opens a solution by looking it up in the master database and bringing its own database up to the
 * structure built by SolutionDbBuilder. Execute reads the solution, and ExecuteValidated opens the
 * solution database and calculates the changes it needs. When changes are needed, the
 * UpdateSolutionRequest event asks a subscriber to confirm before they are applied in one
 * transaction. _solution carries the looked-up record from validation to execution.
 */
using System;
using Velvizo.ModelerEngine.Front;
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Master
  {
  internal sealed partial class OpenSolution : ICommand
    {
    private readonly Service _service;
    /// <summary>
    /// Raised only when the database needs changes; a handler sets Confirm on the event arguments
    /// to allow them.
    /// </summary>
    public event EventHandler<UpdateSolutionEventArgs> UpdateSolutionRequest;
    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();
    private SolutionInfo _solution;

    public IResponse GetResponse()
      {
      return Response;
      }

    internal OpenSolution(Service service)
      {
      _service = service;
      }

    public void Execute()
      {
      using (IConnection masterConnection = _service.OpenMaster())
        {
        // The master connection is only read here, so no transaction is opened on it.
        if (ValidateRequest(masterConnection, out string errorMessage))
          {
          ExecuteValidated();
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
      _solution = SolutionInfo.GetFromMaster(db, Request.SolutionId);
      if (_solution == null)
        {
        errorMessage = Tags[15];
        return false;
        }
      // The name is reported even if the update is later declined.
      Response.SolutionName = _solution.Name;
      errorMessage = "";
      return true;
      }

    private void ExecuteValidated()
      {
      using (IConnection userDb = _service.Adapter.OpenDatabase(_solution.Name))
        ImpactDatabaseIfNeeded(userDb);
      }

    internal void ImpactDatabaseIfNeeded(IConnection db)
      {
      IDatabaseSpecs targetSpecs = BuildTargetSpecs();
      ImpactSequence sequence = GetImpactSequence(db, targetSpecs);
      // A database that needs no steps succeeds without raising the event; otherwise the result
      // depends on confirmation.
      Response.Success = sequence.Steps.Count == 0 || RunSequence(db, targetSpecs);
      }

    private bool RunSequence(IConnection db, IDatabaseSpecs specs)
      {
      // Declining reports failure with a message. Confirming returns true even when the recheck
      // finds nothing left to do.
      if (ConfirmImpact())
        RunImpactIfStillNeeded(db, specs);
      else
        {
        Response.UserErrorMessage = Tags[14];
        return false;
        }

      return true;
      }

    private static IDatabaseSpecs BuildTargetSpecs()
      {
      var builder = new SolutionDbBuilder();
      builder.Build();
      return builder.Specs;
      }

    private static ImpactSequence GetImpactSequence(IConnection db, IDatabaseSpecs specs)
      {
      ImpactSpecs impactSpecs = new ImpactCalculator().Calculate(db, specs);
      return new ImpactSequencer().Run(impactSpecs, db, specs);
      }

    private bool ConfirmImpact()
      {
      var args = new UpdateSolutionEventArgs();
      UpdateSolutionRequest?.Invoke(this, args);
      return args.Confirm;
      }

    /// <summary>
    /// The sequence is recalculated after confirmation, so the steps applied match the database as
    /// it stands once the handler returns.
    /// </summary>
    private void RunImpactIfStillNeeded(IConnection db, IDatabaseSpecs targetSpecs)
      {
      ImpactSequence sequence = GetImpactSequence(db, targetSpecs);
      if (sequence.Steps.Count > 0)
        RunSequence(db, sequence);
      }

    /// <summary>
    /// All steps run in one transaction on the solution database and are committed together once
    /// ExecuteImpact returns.
    /// </summary>
    private void RunSequence(IConnection db, ImpactSequence sequence)
      {
      using (ITransaction tx = db.BeginTransaction())
        {
        new ImpactEngine().ExecuteImpact(tx, sequence);
        tx.Commit();
        }
      }

    public class RequestInfo
      {
      public long SolutionId { get; set; }
      }

    public class ResponseInfo : IResponse
      {
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
      public string SolutionName { get; set; }
      }
    }
  }
