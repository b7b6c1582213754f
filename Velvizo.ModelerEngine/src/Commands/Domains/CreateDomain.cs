using System;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using DbOperation = Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Modules;

namespace Velvizo.ModelerEngine.Commands.Domains
{
  /// <summary>Creates a new domain (DOMAIN object backed by a FIELD_DEFINITION record) in the solution.</summary>
  public sealed class CreateDomain : Front.ICommand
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

    /// <summary>Initializes a new instance.</summary>
    /// <param name="service">Parent service.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal CreateDomain(Front.Service service) { _service = service; }//CreateDomain

    /// <summary>Sets the default values of the field definition.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BlankValues()
    {
      // These defaults describe a 30-character text field with no decimals, no format and no
      // category flag; Execute does not call this, so the caller must call it before filling in
      // the request if these values are wanted.
      Request.Definition.DataType = DBDataTypes.DBTypeString;
      Request.Definition.MaxLen = 30;
      Request.Definition.Decimals = 0;
      Request.Definition.Format = "";
      Request.Definition.IsCategory = false;
    }//BlankValues

    /// <summary>Creates the new domain.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      using (IConnection db = _service.OpenSolution())
      {
        using (ITransaction tx = db.BeginTransaction())
        {
          string errorMessage;
          // When validation fails, the transaction is rolled back explicitly and the user-facing
          // message is returned instead of an exception.
          if (ValidateRequest(db, out errorMessage))
          {
            ExecuteValidated(tx);
            Response.Success = true;
            tx.Commit();
          }
          else
          {
            Response.Success = false;
            Response.UserErrorMessage = errorMessage;
            tx.Rollback();
          }//if-else
        }//using transaction
      }//using connection
    }//Execute

    /// <summary>Validates the request.</summary>
    /// <param name="db">Database connection.</param>
    /// <param name="errorMessage">Output: error for the user.</param>
    /// <returns>True when the request is valid.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ValidateRequest(IConnection db, out string errorMessage)
    {
      // The && short-circuits, so if the object info fails validation, the definition is never
      // checked and errorMessage keeps the object-info error.
      return Request.ObjectInfo.Validate(db, out errorMessage) &&
        Request.Definition.Validate(out errorMessage);
    }//ValidateRequest

    /// <summary>Performs the creation.</summary>
    /// <param name="tx">Transaction.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteValidated(ITransaction tx)
    {
      // The field definition and the object are saved first because the domain record needs both
      // of their new ids.
      long defId = Request.Definition.SaveAsNewRecord(tx);
      long objectId = Request.ObjectInfo.SaveAsNewRecord(tx, UserObjectType.Domain);
      SaveDomainRecord(tx, objectId, defId);
      // Compilation runs inside the same transaction, after the domain row exists; if it throws,
      // Commit is never reached.
      CompilerBridge.CompileSingleNewObject(tx, objectId);

      // The id returned to the caller is the object id, not the field definition id or the domain
      // record id.
      Response.DomainId = objectId;
    }//ExecuteValidated

    /// <summary>Saves the domain record (links the object to its field definition).</summary>
    /// <param name="tx">Transaction.</param>
    /// <param name="objectId">Object ID.</param>
    /// <param name="fieldDefinitionId">Field definition ID.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SaveDomainRecord(ITransaction tx, long objectId, long fieldDefinitionId)
    {
      // Column 1 holds the object id and column 2 holds the field definition id; the casts to
      // long? select the nullable Cell conversion.
      var values = new System.Collections.Generic.Dictionary<int, Cell>
        {
          { 1, (long?)objectId },
          { 2, (long?)fieldDefinitionId }
        };

      long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Domain);
      // The id of the inserted domain row is written to newRecordId but is not used after the
      // insert.
      long newRecordId = 0;
      ((IEditor)tx.GetTable(tableId).Editor).Insert(values, out newRecordId);
    }//SaveDomainRecord

    /// <summary>Returns the command response.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Front.IResponse GetResponse()
    {
      return Response;
    }//GetResponse

    #endregion //:: Methods ::

    #region :: Nested Classes ::

    /// <summary>Request parameters.</summary>
    public class RequestInfo
    {
      #region :: Properties ::

      /// <summary>General object information (name, package, description).</summary>
      public CreateObjectRequest ObjectInfo { get; private set; }

      /// <summary>Field definition for this domain.</summary>
      public FieldDefinitionRecord Definition { get; private set; }

      #endregion //:: Properties ::

      #region :: Constructors ::

      /// <summary>Initializes a new instance.</summary>
      public RequestInfo()
      {
        ObjectInfo = new CreateObjectRequest();
        Definition = new FieldDefinitionRecord();
      }//RequestInfo

      #endregion //:: Constructors ::
    }//RequestInfo

    /// <summary>Response output.</summary>
    public class ResponseInfo : Front.IResponse
    {
      #region :: Properties ::

      /// <summary>Created domain object ID.</summary>
      public long DomainId { get; internal set; }

      /// <summary>Indicates success.</summary>
      public bool Success { get; set; }

      /// <summary>Error message for the user.</summary>
      public string UserErrorMessage { get; set; }

      #endregion //:: Properties ::

      #region :: Constructors ::

      /// <summary>Initializes a new instance.</summary>
      public ResponseInfo() {}//ResponseInfo

      #endregion //:: Constructors ::
    }//ResponseInfo

    #endregion //:: Nested Classes ::
  }//CreateDomain
}//namespace
