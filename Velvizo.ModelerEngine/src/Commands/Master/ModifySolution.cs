/*
 * Renames a solution, both its row in the master database and the solution's own database. Execute
 * validates inside a master transaction, then ExecuteValidated updates the record and renames the
 * database through the service's shared adapter before committing. A failed check rolls back and
 * reports its message. Keeping the current name passes validation and changes nothing, yet still
 * reports success.
 */
using Velvizo.ModelerEngine.Front;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Master
  {
  public sealed partial class ModifySolution : ICommand
    {
    private readonly Service _service;
    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();
    internal ModifySolution(Service service)
      {
      _service = service;
      }

    public void Execute()
      {
      using (IConnection masterConnection = _service.OpenMaster())
        {
        using (ITransaction masterTx = masterConnection.BeginTransaction())
          {
          if (ValidateRequest(masterTx, out SolutionInfo info, out string errorMessage))
            {
            ExecuteValidated(masterTx, info);
            Response.Success = true;
            masterTx.Commit();
            return;
            }
          else
            {
            Response.Success = false;
            Response.UserErrorMessage = errorMessage;
            masterTx.Rollback();
            return;
            }
          }
        }
      }

    private bool ValidateRequest(ITransaction tx, 
                                 out SolutionInfo info, out string errorMessage)
      {
      // A missing solution is reported before the new name is even validated.
      info = SolutionInfo.GetFromMaster(tx.Parent, Request.SolutionId);
      if (info == null)
        {
        errorMessage = Tags[15];
        return false;
        }

      if (!Database.Structure.Identifiers.Validate(Request.NewName, out errorMessage))
        return false;

      // An unchanged name ends validation here and skips the duplicate-solution and
      // duplicate-database checks, which matter only for a new name.
      if (info.Name == Request.NewName)
        return true;

      if (CreateSolution.CheckSolution(Request.NewName, tx))
        {
        // The message is built as leading text, then the new name, then closing text; the database
        // check below uses the same closing part.
        errorMessage = Tags[16] + Request.NewName + Tags[17];
        return false;
        }

      if (CreateSolution.CheckDatabase(_service, Request.NewName))
        {
        errorMessage = Tags[18] + Request.NewName + Tags[17];
        return false;
        }

      errorMessage = "";
      return true;
      }

    private void ExecuteValidated(ITransaction tx, SolutionInfo info)
      {
      if (Request.NewName != info.Name)
        {
        // The record is updated inside the master transaction before the database is renamed. If
        // the rename throws, Commit is never reached.
        RenameRecord(tx);
        RenameDatabase(info.Name);
        }
      }

    private void RenameRecord(ITransaction tx)
      {
      var row = new System.Collections.Generic.Dictionary<int, Extensibility.Operation.Cell>
                  {
                  { 1, Request.SolutionId },
                  { 2, Request.NewName }
                  };
      long solutionTableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Solution);
      tx.GetTable(solutionTableId).Editor.Update(row);
      }

    private void RenameDatabase(string dbName)
      {
      // The old name comes from the master record read during validation, because Request carries
      // only the new name.
      _service.Adapter.RenameDatabase(dbName, Request.NewName);
      }

    public IResponse GetResponse()
      {
      return Response;
      }


    /// <summary>
    /// The caller fills this in before Execute.
    /// </summary>
    public class RequestInfo
      {
      public long SolutionId { get; set; }
      public string NewName { get; set; }
      }

    public class ResponseInfo : IResponse
      {
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
      }
    }
  }
