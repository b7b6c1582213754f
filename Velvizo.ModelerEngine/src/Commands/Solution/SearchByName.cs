using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Transport;
using DbOperation = Velvizo.Database.Operation;

namespace Velvizo.ModelerEngine.Commands.Solution
{
  /// <summary>Searches all objects in the system by name (case-insensitive).</summary>
  public sealed class SearchByName : Front.ICommand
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
    internal SearchByName(Front.Service service) { _service = service; }//SearchByName

    /// <summary>Executes the search.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      using (Database.Interfaces.IConnection db = _service.OpenSolution())
      {
        ExecuteValidated(db);
        Response.Success = true;
      }//using connection
    }//Execute

    /// <summary>Performs the search.</summary>
    /// <param name="db">Database connection.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteValidated(Database.Interfaces.IConnection db)
    {
      // With SearchEmptyString false, a null, empty or whitespace-only SearchText returns at once
      // with no query and no results, yet Execute still reports Success.
      if (!Request.SearchEmptyString && string.IsNullOrWhiteSpace(Request.SearchText))
        return;

      RunSearch(db);
    }//ExecuteValidated

    /// <summary>Builds and executes the database query.</summary>
    /// <param name="db">Database connection.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RunSearch(Database.Interfaces.IConnection db)
    {
      long objectTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);

      // The 50 passed here matches the row cap in ProcessResults; keep the two equal if the limit
      // changes.
      using (ICursor cursor = db.CreateCursor(objectTableId, 0, 50))
      {
        SetCursorSpecs(cursor);
        ProcessResults(cursor);
      }
    }//RunSearch

    /// <summary>Configures the cursor specification.</summary>
    /// <param name="cursor">Cursor (not null).</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetCursorSpecs(ICursor cursor)
    {
      // The fields added here, together with the package field added through the foreign key
      // below, must stay in this order, because ReadResultRow reads them by position 1 to 5: id,
      // type, name, description, package name.
      cursor.Specs.AddFieldRange(1, 2);
      cursor.Specs.AddField(5);
      cursor.Specs.AddField(8);

      // UserObjectType.None means no type filter; any other value restricts rows to that type.
      if (Request.FilterByType != UserObjectType.None)
        cursor.Specs.AddEqualCondition(2, (int?)Request.FilterByType);

      // An exact match compares SearchText as given against field 5, with no upper-casing, unlike
      // the pattern branch.
      if (Request.ExactMatch)
        cursor.Specs.AddEqualCondition(5, Request.SearchText);
      else
      {
        // The text is upper-cased with the invariant culture and a trailing % is added, so "ord"
        // becomes "ORD%"; a null SearchText becomes "%".
        string pattern = (Request.SearchText ?? "").ToUpperInvariant() + "%";
        cursor.Specs.AddCondition(9, DbOperation.CursorConditionOperator.Like, pattern);
      }//if-else

      // The package name is read through the Package foreign key, so it arrives as the fifth
      // output column after the object's own fields.
      cursor.Specs.BaseView
        .AddForeignKey("Package", 1)
          .AddField(2);
    }//SetCursorSpecs

    /// <summary>Reads result rows from the cursor.</summary>
    /// <param name="cursor">Cursor (not null).</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessResults(ICursor cursor)
    {
      // Reading stops at 50 rows even if the cursor has more.
      cursor.Open();
      while (Response.Results.Count < 50 && cursor.Next())
        ReadResultRow(cursor);

      // The flag is also true when exactly 50 rows matched, so it means the limit was reached, not
      // that more rows exist.
      Response.MaxResultsReached = Response.Results.Count >= 50;
    }//ProcessResults

    /// <summary>Reads one result row from the cursor and adds it to the response.</summary>
    /// <param name="cursor">Cursor (not null).</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadResultRow(ICursor cursor)
    {
      // Each variable starts at a default so that what Read leaves behind is well defined; the
      // read types must match the column types at each position.
      long id = 0;
      cursor.Read(1, out id);

      int type = 0;
      cursor.Read(2, out type);

      string name = null;
      cursor.Read(3, out name);

      string description = null;
      cursor.Read(4, out description);

      string packageName = null;
      cursor.Read(5, out packageName);

      Response.Results.Add(new ResultRow
        {
          ObjectId = id, ObjectName = name, ObjectType = (UserObjectType)type,
          Description = description, PackageName = packageName
        });
    }//ReadResultRow

    #endregion //:: Methods ::

    #region :: Nested Classes ::

    /// <summary>Request parameters.</summary>
    public class RequestInfo
    {
      /// <summary>Current package ID.</summary>
      public long CurrentPackage { get; set; }

      /// <summary>Text to search for.</summary>
      public string SearchText { get; set; }

      /// <summary>Filter by this object type (None = no filter).</summary>
      public UserObjectType FilterByType { get; set; }

      /// <summary>Include results when search text is empty.</summary>
      public bool SearchEmptyString { get; set; }

      /// <summary>Use exact match instead of a pattern match.</summary>
      public bool ExactMatch { get; set; }
    }//RequestInfo

    /// <summary>Response output.</summary>
    public class ResponseInfo : Front.IResponse
    {
      #region :: Properties ::

      /// <summary>Matching objects.</summary>
      public List<ResultRow> Results { get; private set; }

      /// <summary>True when the result set was at its limit.</summary>
      public bool MaxResultsReached { get; set; }

      /// <summary>Indicates success.</summary>
      public bool Success { get; set; }

      /// <summary>Error message for the user.</summary>
      public string UserErrorMessage { get; set; }

      #endregion //:: Properties ::

      #region :: Constructors ::

      /// <summary>Initializes a new instance.</summary>
      public ResponseInfo()
      {
        Results = new List<ResultRow>();
      }//ResponseInfo

      #endregion //:: Constructors ::
    }//ResponseInfo

    /// <summary>A single result row.</summary>
    public sealed class ResultRow
    {
      /// <summary>Object ID.</summary>
      public long ObjectId { get; set; }

      /// <summary>Object name.</summary>
      public string ObjectName { get; set; }

      /// <summary>Object type.</summary>
      public UserObjectType ObjectType { get; set; }

      /// <summary>Description.</summary>
      public string Description { get; set; }

      /// <summary>Package name.</summary>
      public string PackageName { get; set; }
    }//ResultRow

    #endregion //:: Nested Classes ::
  }//SearchByName
}//namespace
