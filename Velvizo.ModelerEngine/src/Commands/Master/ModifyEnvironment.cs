/*
 * Renames an environment and updates its stored connection settings in the master database.
 * Execute opens a master connection and transaction, then ValidateRequest loads the current
 * record, builds a database adapter from the requested credentials and checks the request. Only
 * after that does ExecuteValidated rename the environment's database through that adapter and
 * rewrite the record. A failed check rolls back and puts the message in Response, while success
 * commits.
 */
using System;
using System.Collections.Generic;
using Velvizo.ModelerEngine.Front;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Database.Structure;
using Velvizo.Database.Manager;

namespace Velvizo.ModelerEngine.Commands.Master
  {
  public sealed partial class ModifyEnvironment : ICommand
    {
    /// <summary>
    /// Supplies the master connection and the node used when building the adapter.
    /// </summary>
    private readonly Service _service;
    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();
    public IResponse GetResponse()
      {
      return Response;
      }
    internal ModifyEnvironment(Service service)
      {
      _service = service;
      }


    public void Execute()
      {
      using (IConnection masterConnection = _service.OpenMaster())
        {
        using (ITransaction masterTx = masterConnection.BeginTransaction())
          {
          // ExecuteValidated reuses the record and adapter produced by validation, so validation
          // must run first.
          if (ValidateRequest(masterTx, out EnvironmentRecord record, 
                              out IAdapter adapter, out string errorMessage))
            {
            ExecuteValidated(masterTx, record, adapter);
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

    private bool ValidateRequest(ITransaction masterTx, 
                                out EnvironmentRecord record, out IAdapter adapter, 
                                out string errorMessage)
      {
      // The record is loaded before any check because the name comparisons below need the current
      // name.
      record = EnvironmentRecord.ReadFromMaster(masterTx.Parent, Request.EnvironmentId);
      // The server and adapter type come from the stored record, but the login comes from the
      // request, so the database check and rename run with the new credentials.
      adapter = GetAdapter(record);
      if (!Identifiers.Validate(Request.Name, out errorMessage))
        return false;
      // When the requested name equals the current one, both this duplicate check and the database
      // check below are skipped. For example, saving Sales as Sales with only a new password goes
      // straight to the credential checks.
      if (Request.Name != record.Name && CreateEnvironment.DuplicateName(masterTx, Request.Name))
        {
        errorMessage = Tags[3];
        return false;
        }
      if (Request.Name != record.Name && adapter.CheckDatabase(Request.Name))
        {
        errorMessage = Tags[4];
        return false;
        }
      // Credentials are required only for non-integrated login. The user must contain
      // non-whitespace text, but the password only has to be non-empty.
      if (!Request.Integrated && string.IsNullOrWhiteSpace(Request.User))
        {
        errorMessage = Tags[5];
        return false;
        }
      if (!Request.Integrated && string.IsNullOrEmpty(Request.Password))
        {
        errorMessage = Tags[6];
        return false;
        }
      errorMessage = "";
      return true;
      }

    private void ExecuteValidated(ITransaction masterTx, EnvironmentRecord record, IAdapter adapter)
      {
      // The database is renamed before the record is rewritten, so an exception from the rename
      // skips both UpdateRecord and Commit.
      if (record.Name != Request.Name)
        RenameDatabase(record, adapter);
      UpdateRecord(masterTx);
      }

    private void RenameDatabase(EnvironmentRecord record, IAdapter adapter)
      {
      adapter.RenameDatabase(record.Name, Request.Name);
      }

    private IAdapter GetAdapter(EnvironmentRecord record)
      {
      return DatabaseManager.CreateAdapter(_service.Node, record.AdapterType, record.Server, Request.Integrated,
                                    Request.User, Request.Password);
      }

    private void UpdateRecord(ITransaction tx)
      {
      string user = GetUser(Request.Integrated, Request.User);
      string protectedRequestedPassword = GetProtectedPassword(Request.Integrated, Request.Password);
      // The cells are keyed by column number. User and password pass through GetUser and
      // GetProtectedPassword, so integrated login stores empty strings for both.
      var row = new Dictionary<int, Extensibility.Operation.Cell>
        {
                  { 1, Request.EnvironmentId },
                  { 2, Request.Name },
                  { 6, Request.Integrated },
                  { 7, user },
                  { 8, protectedRequestedPassword }
        };
      long environmentTableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Environment);
      tx.GetTable(environmentTableId).Editor.Update(row);
      }

    /// <summary>
    /// Returns an empty string for integrated login, so no user name is kept once integrated login
    /// is chosen.
    /// </summary>
    internal static string GetUser(bool integrated, string user)
      {
      return integrated ? "" : user;
      }

    /// <summary>
    /// Stores the password only in the form returned by BridgeToOS.Encrypt. Integrated login yields
    /// an empty string without calling it.
    /// </summary>
    internal static string GetProtectedPassword(bool integrated, string password)
      {
      if (integrated)
        return "";
      else
        return BridgeToOS.Encrypt(password);
      }

    /// <summary>
    /// The caller fills this in before Execute, and EnvironmentId selects the record to change.
    /// </summary>
    public class RequestInfo
      {
      public long EnvironmentId { get; set; }
      public string Name { get; set; }
      public bool Integrated { get; set; }
      public string User { get; set; }
      public string Password { get; set; }
      }

    /// <summary>
    /// Read through GetResponse after Execute. UserErrorMessage is set only when validation fails.
    /// </summary>
    public class ResponseInfo : IResponse
      {
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
      }
    }
  }
