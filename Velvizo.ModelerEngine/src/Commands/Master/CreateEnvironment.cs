/*
 * Creates a new environment from the request. It checks the request inside a master-database
 * transaction, makes sure the adapter row exists, creates the physical database through that
 * adapter, and then inserts the environment row. Callers fill Request, call Execute and read
 * Response. When a check fails, Response carries Success false and a translated message, and the
 * transaction is rolled back. The adapter row is written on a second master connection with its
 * own transaction. The environment row goes through the transaction opened in Execute and is
 * committed only after every step returns.
 */
namespace Velvizo.ModelerEngine.Commands.Master;

using System.Collections.Generic;
using Velvizo.CommonUI;
using Velvizo.Database;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Extensibility.Operation;

public sealed class CreateEnvironment : ICommand
{
    readonly Service _service;

    readonly RequestInfo _request;
    public RequestInfo Request
    {get{return _request;}}

    readonly ResponseInfo _response;
    public ResponseInfo Response
    {get{return _response;}}

    internal CreateEnvironment(Service service)
    {
        _request=new();
        _response=new();

        _service = service;
    }

    /// <summary>
    /// Validation and insertion share one transaction, and Commit runs only after ExecuteValidated
    /// returns, so an exception from any creation step skips it.
    /// </summary>
    public void Execute()
    {
        using var connection = _service.OpenMaster();
        using var tx = connection.BeginTransaction();

        if (!ValidateRequest(tx, out var errorMessage))
        {
            Response.Success=false;
            Response.UserErrorMessage=errorMessage;
            tx.Rollback();
            return;
        }

        ExecuteValidated(tx);
        Response.Success=true;
        tx.Commit();
    }

    /// <summary>
    /// Checks run in this order and the first failure wins, so a bad name is reported before any
    /// database or server lookup; on success errorMessage is the empty string.
    /// </summary>
    bool ValidateRequest(ITransaction tx, out string errorMessage)
    {
        if (!Identifiers.IsValidName(Request.Name)) {
            errorMessage = Translator.Translate(14500);
            return false;
        }
        if (!CheckSolutionId(tx)) {
            errorMessage = Translator.Translate(14734);
            return false;
        }
        if (DuplicateName(tx, Request.Name)) {
            errorMessage = Translator.Translate(14790);
            return false;
        }
        if (DatabaseAlreadyExists()) {
            errorMessage = Translator.Translate(14896);
            return false;
        }
        errorMessage = "";
        return true;
    }

    /// <summary>
    /// Passes only when the master database holds a solution with the requested id.
    /// </summary>
    bool CheckSolutionId(ITransaction tx)
    {
        var s = SolutionInfo.GetFromMaster(tx.Parent, Request.SolutionId);
        return s != null;
    }

    /// <summary>
    /// Returns true when at least one environment row already has this exact name; one successful
    /// Next call is enough to decide.
    /// </summary>
    internal static bool DuplicateName(ITransaction tx, string name)
    {
        var tableId = 3L;
        using var cursor = tx.Parent.CreateCursor(tableId, 1,1);
        cursor.Specs.AddField((int)MasterDbBuilder.EnvironmentTableFields.CodeId);
        cursor.Specs.AddEqualCondition((int)MasterDbBuilder.EnvironmentTableFields.Name, name);
        cursor.Open();
        if (cursor.Next()) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Asks the database server, through an adapter built from the request's connection settings,
    /// whether a database with the environment name is already there.
    /// </summary>
    bool DatabaseAlreadyExists()
    {
        var a = GetAdapter();
        return a.CheckDatabase(Request.Name);
    }

    IAdapter GetAdapter()
    {
        return DatabaseManager.CreateAdapter(
            (ICommonNode)_service.Node,
            Request.AdapterId,
            Request.ServerName,
            Request.Integrated,
            Request.UserName,
            Request.Password);
    }

    /// <summary>
    /// The adapter row and the physical database are created before the environment row, whose new
    /// id becomes Response.EnvironmentId.
    /// </summary>
    void ExecuteValidated(ITransaction tx)
    {
        CreateAdapterIfNeeded();
        CreatePhysicalDatabase();
        Response.EnvironmentId = CreateEnvironmentRecord(tx);
    }

    /// <summary>
    /// Opens a separate master connection, so the adapter row is committed by its own transaction,
    /// apart from the one passed to ExecuteValidated.
    /// </summary>
    void CreateAdapterIfNeeded()
    {
        using var c = _service.OpenMaster();
        CreateAdapterIfNeeded(c);
    }

    void CreateAdapterIfNeeded(IConnection master)
    {
        if (NeedCreateAdapter(master))
            CreateAdapter(master);
    }

    /// <summary>
    /// Returns true when no adapter row has the requested id; the enum value is compared as a
    /// nullable int.
    /// </summary>
    bool NeedCreateAdapter(IConnection master)
    {
        var tableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Adapter);
        using var cursor = master.CreateCursor(tableId, 0, 1);
        cursor.Specs.AddField((int)MasterDbBuilder.AdapterTableFields.Id);
        cursor.Specs.AddEqualCondition((int)MasterDbBuilder.AdapterTableFields.Id,
            (int?)Request.AdapterId);
        cursor.Open();
        return !cursor.Next();
    }

    void CreateAdapter(IConnection master)
    {
        using var tx = master.BeginTransaction();
        InsertAdapterRecord(tx);
        tx.Commit();
    }

    /// <summary>
    /// The adapter row stores the enum's integer value as its id and a display name from
    /// Install.GetAdapterName; the new record id is not used.
    /// </summary>
    void InsertAdapterRecord(ITransaction tx)
    {
        var id = (int)Request.AdapterId;
        var values = new Dictionary<int, Velvizo.Extensibility.Operation.Cell> {
            { (int)MasterDbBuilder.AdapterTableFields.Id, id },
            { (int)MasterDbBuilder.AdapterTableFields.Name,
                Install.GetAdapterName(_service.Node, (DatabaseAdapterType)id) },
        };
        var tableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Adapter);
        long recordId = 0;
        tx.GetTable(tableId).Editor.Insert(values, out recordId);
    }

    /// <summary>
    /// Only the side effect is needed here, because the connection returned by CreateDatabase is
    /// disposed as soon as the method ends.
    /// </summary>
    void CreatePhysicalDatabase()
    {
        var a = GetAdapter();
        using var connection = a.CreateDatabase(Request.Name, Request.Collation);
    }

    /// <summary>
    /// A null or empty password is stored as the empty string; any other value is passed through
    /// BridgeToOS.Encrypt before storage.
    /// </summary>
    internal static string GetProtectedPassword(string password)
    {
        if (string.IsNullOrEmpty(password))
            return "";
        return BridgeToOS.Encrypt(password);
    }

    /// <summary>
    /// Null server and user names become empty strings, and the password is stored only in the form
    /// returned by GetProtectedPassword; the method returns the id assigned by the insert.
    /// </summary>
    long CreateEnvironmentRecord(ITransaction tx)
    {
        var password = GetProtectedPassword(Request.Password);
        var values = new Dictionary<int, Velvizo.Extensibility.Operation.Cell> {
            { (int)MasterDbBuilder.EnvironmentTableFields.Name, Request.Name },
            { (int)MasterDbBuilder.EnvironmentTableFields.SolutionId, Request.SolutionId },
            { (int)MasterDbBuilder.EnvironmentTableFields.AdapterId, (int)Request.AdapterId },
            { (int)MasterDbBuilder.EnvironmentTableFields.ServerName, Request.ServerName ?? "" },
            { (int)MasterDbBuilder.EnvironmentTableFields.Integrated, Request.Integrated },
            { (int)MasterDbBuilder.EnvironmentTableFields.UserName, Request.UserName ?? "" },
            { (int)MasterDbBuilder.EnvironmentTableFields.Password, password },
        };
        var tableId = MasterDbBuilder.GetTableId(MasterDbBuilder.TablesEnum.Environment);
        long id = 0;
        tx.GetTable(tableId).Editor.Insert(values, out id);
        return id;
    }

    public IResponse GetResponse()
    {
        return Response;
    }

    public class RequestInfo
    {
        string _name;
        public string Name
        {get{return _name;}set{_name=value;}}

        long _solutionId;
        public long SolutionId
        {get{return _solutionId;}set{_solutionId=value;}}

        DatabaseAdapterType _adapterId;
        public DatabaseAdapterType AdapterId
        {get{return _adapterId;}set{_adapterId=value;}}

        string _serverName;
        public string ServerName
        {get{return _serverName;}set{_serverName=value;}}

        bool _integrated;
        public bool Integrated
        {get{return _integrated;}set{_integrated=value;}}

        string _userName;
        public string UserName
        {get{return _userName;}set{_userName=value;}}

        string _password;
        public string Password
        {get{return _password;}set{_password=value;}}

        string _collation;
        public string Collation
        {get{return _collation;}set{_collation=value;}}
    }

    /// <summary>
    /// Execute sets Success; UserErrorMessage is filled only when a check fails, and EnvironmentId
    /// only after a successful insert.
    /// </summary>
    public class ResponseInfo : IResponse
    {
        long _environmentId;
        public long EnvironmentId
        {get{return _environmentId;}set{_environmentId=value;}}

        bool _success;
        public bool Success
        {get{return _success;}set{_success=value;}}

        string _userErrorMessage;
        public string UserErrorMessage
        {get{return _userErrorMessage;}set{_userErrorMessage=value;}}
    }
}
