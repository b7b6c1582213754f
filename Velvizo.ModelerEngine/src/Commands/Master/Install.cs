/*
 * Sets up the master database, either by connecting to an existing one or by creating a new one,
 * and then saves the setup through Settings. Execute builds a fresh Response and runs
 * ValidateRequest. It returns early when validation fails or when a ConnectExisting request
 * repeats the saved setup. For CreateNew, CreateMasterDatabase creates an empty database, builds
 * its structure in one committed transaction and inserts the adapter rows in a second. Each
 * adapter used for checks or creation is built anew from the request's server, type and
 * credentials.
 */
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Transport;
using System.Collections.Generic;
using IResponse = Velvizo.ModelerEngine.Front.IResponse;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Master
{
  public sealed class Install : Velvizo.ModelerEngine.Front.ICommand
  {
    public enum InstallOption
    {
      /// <summary>
      /// An Option left at its default of 0 matches neither member. Validation then skips both
      /// existence checks, and Execute only saves the settings.
      /// </summary>
      ConnectExisting = 1, CreateNew = 2
    }

    #region Inner types

    public class RequestInfo
    {
      public Install.InstallOption Option { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public SetupInfo Info { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public RequestInfo()
      {        
        // Info is set here, so ValidateRequest and GetAdapter dereference it without null checks
        // unless a caller replaces it with null.
        Info = new SetupInfo();
      }
    }

    public class ResponseInfo : IResponse
    {
      public bool Success { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public string UserErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    #endregion

    private readonly RequestInfo _request;
    /// <summary>
    /// _response is not created in the constructor, so Response is null until the first Execute.
    /// </summary>
    private ResponseInfo _response;
    private readonly Node.IPlatformNode _node;
    
    public Install.RequestInfo Request
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _request; }
    }

    public Install.ResponseInfo Response 
    { 
      [MethodImpl(MethodImplOptions.NoInlining)] 
      get { return _response; }

      [MethodImpl(MethodImplOptions.NoInlining)] 
      private set { _response = value; } 
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Install(Node.IPlatformNode node)
    {
      _request = new Install.RequestInfo();      
      _node = node;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      // A new response for each call keeps a failed run from showing Success or a message left by
      // an earlier run.
      Response = new ResponseInfo();

      bool noChanges;
      string errorMessage;
      if (!ValidateRequest(out noChanges, out errorMessage))
      {
        Response.Success = false;
        Response.UserErrorMessage = errorMessage;
        return;
      }

      if (noChanges)
      {
        // Already installed and no changes given. No databases to create or
        // alter. Just report a success.
        Response.Success = true;
        return;
      }

      ExecuteValidated();
      Response.Success = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteValidated()
    {
      if (Request.Option == Install.InstallOption.CreateNew)
        CreateMasterDatabase(Request.Info);

      // Settings are saved for both options, but for CreateNew only after creation has returned.
      // An exception while creating therefore propagates before anything is saved.
      Settings.SaveInfo(Request.Info);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ValidateRequest(out bool noChanges, out string errorMessage)
    {
      SetupInfo info = Settings.GetInfo();
      // noChanges needs ConnectExisting, saved settings and equal settings. For example, CreateNew
      // with identical settings goes on through validation and fails if the database already
      // exists.
      noChanges = (Request.Option == Install.InstallOption.ConnectExisting) && (info != null) && info.IsEqualTo(Request.Info);

      if (noChanges)
      {
        errorMessage = "";
        return true;
      }

      // The name checks run before any adapter is created, so an empty or invalid name never
      // reaches the server.
      if (string.IsNullOrWhiteSpace(Request.Info.MasterDbName))
      {
        errorMessage = L10nStrings.ErrorMessage_UpdateCommand_MasterAdapterEmpty;
        return false;
      }

      if (!Identifiers.IsValidName(Request.Info.MasterDbName))
      {
        errorMessage = L10nStrings.ErrorMessage_UpdateCommand_MasterAdapterNotValid;
        return false; 
      }

      // CreateNew requires the database to be absent. ConnectExisting, through IsDevDatabase,
      // requires it to exist and be readable.
      if ((Request.Option == Install.InstallOption.CreateNew) && DatabaseAlreadyExists())
      {
        errorMessage = L10nStrings.ErrorMessage_UpdateCommand_MasterAdapterAlreadyExists;
        return false;
      }

      if (Request.Option == Install.InstallOption.ConnectExisting)
        if (!IsDevDatabase(out errorMessage))
          return false;

      errorMessage = "";
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool DatabaseAlreadyExists()
    {
      return GetAdapter().CheckDatabase(Request.Info.MasterDbName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsDevDatabase(out string errorMessage)
    {
      if (!DatabaseAlreadyExists())
      {
        errorMessage = L10nStrings.ErrorMessage_UpdateCommand_DatabaseDoesNotExist;
        return false;
      }
      else
        return ReadExistingDatabase(out errorMessage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ReadExistingDatabase(out string errorMessage)
    {
      // Any exception from opening the database or reading the first row becomes the
      // CannotReadAdapters message instead of propagating.
      try
      {
        ReadFirstAdapter();
        errorMessage = "";
        return true;
      }
      catch
      {
        errorMessage = L10nStrings.ErrorMessage_UpdateCommand_CannotReadAdapters;
        return false;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadFirstAdapter()
    {
      using (IConnection connection = GetAdapter().OpenDatabase(Request.Info.MasterDbName))
      {
        long tableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Adapter);
        // Only whether this read throws matters. The row and the result of Next are discarded.
        using (var cursor = connection.CreateCursor(tableId, 0, 1))
        {
          cursor.Specs.AddFieldRange(1, 2);
          cursor.Open();
          cursor.Next();
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IAdapter GetAdapter()
    {
      AccessCredentials credentials = Request.Info.MasterDbCredentials;
      // Each call builds a new adapter. A ConnectExisting validation therefore creates one for the
      // existence check and another for the read.
      IAdapter adapter = DatabaseManager.CreateAdapter(_node, Request.Info.MasterDbType);
      adapter.SetConnectionData(Request.Info.ServerName, credentials.Authenticated, credentials.User, credentials.Password);

      return adapter;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateMasterDatabase(SetupInfo info)
    {
      IAdapter envAdapter;
      // Structure and data are committed in separate transactions. The adapter rows are inserted
      // only after the structure built from MasterDbBuilder has been committed.
      using (IConnection masterDbConnection = CreateBlankDatabase(info, out envAdapter))
      {
        using (ITransaction tx = masterDbConnection.BeginTransaction())
        {
          FillStructure(tx);
          tx.Commit();
        }

        using (ITransaction tx = masterDbConnection.BeginTransaction())
        {
          FillData(tx);
          tx.Commit();
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IConnection CreateBlankDatabase(SetupInfo info, out IAdapter envAdapter)
    {
      envAdapter = DatabaseManager.CreateAdapter(_node, info.MasterDbType);
      envAdapter.SetConnectionData(info.ServerName, info.MasterDbCredentials.Authenticated, info.MasterDbCredentials.User, info.MasterDbCredentials.Password);
      // The returned connection carries both transactions in CreateMasterDatabase and is disposed
      // there. The second argument is passed as an empty string.
      return envAdapter.CreateDatabase(info.MasterDbName, "");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FillStructure(ITransaction tx)
    {
      var builder = new MasterDbBuilder();
      // ImpactEngine applies the specs built by MasterDbBuilder to the blank database inside tx.
      IDatabaseSpecs specs = builder.BuildSpecs();

      ImpactEngine impactEngine = new ImpactEngine();
      impactEngine.ExecuteImpact(tx, specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FillData(ITransaction tx)
    {
      // Adapter ids 1 to 3 are the DatabaseAdapterType values, written as field 1.
      InsertAdapter(tx, 1, GetAdapterName(_node, DatabaseAdapterType.SqlServer));
      InsertAdapter(tx, 2, GetAdapterName(_node, DatabaseAdapterType.PostgreSQL));
      InsertAdapter(tx, 3, GetAdapterName(_node, DatabaseAdapterType.Firebird));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetAdapterName(Node.IPlatformNode node, DatabaseAdapterType adapterId)
    {
      // The method is static and does not depend on the request; it needs only the node to look up
      // an adapter name.
      return DatabaseManager.GetAdapterName(node, adapterId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InsertAdapter(ITransaction tx, int adapterId, string adapterName)
    {
      const long tableId = 1;
      // Field 1 takes the adapter id and field 2 its name. Both values are stored as Cell through
      // implicit conversions from int and string.
      var dict = new Dictionary<int, Cell>
      {
        { 1, adapterId },
        { 2, adapterName }
      };

      long recordId;

      ITable table = tx.GetTable(tableId);
      table.Editor.Insert(dict, out recordId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IResponse GetResponse()
    {
      return Response;
    }
  }
}
