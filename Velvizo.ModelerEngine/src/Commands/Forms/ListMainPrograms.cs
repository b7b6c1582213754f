/*
 * Lists rows of the Compiled table that match a fixed equality filter, joining each row to its
 * form and that form's package, and returns them as ResultRow objects. PrepareCursor sets up the
 * fields, filter and joins and then opens the cursor. ProcessRow reads each fetched row by
 * position into the response.
 */
using System.Collections.Generic;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Forms
{
  public sealed class ListMainPrograms : ICommand
  {
    private readonly Service _service;

    public RequestInfo Request { get; } = new RequestInfo();
    public ResponseInfo Response { get; } = new ResponseInfo();

    public IResponse GetResponse()
    {
      return Response;
    }

    internal ListMainPrograms(Service service)
    {
      _service = service;
    }

    public void Execute()
    {
      using (var db = _service.OpenSolution())
      {
        ExecuteValidated(db);
        Response.Success = true;
      }
    }

    private void ExecuteValidated(Database.Interfaces.IConnection db)
    {
      long compiledTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);

      // The cursor is disposed after the loop whether or not any rows came back. An empty result
      // still reports Success with an empty Results list.
      using (var cursor = db.CreateCursor(compiledTable, 3, 0))
      {
        PrepareCursor(cursor);

        while (cursor.Next())
          ProcessRow(cursor);
      }
    }

    /// <summary>
    /// Only base rows whose field 5 equals true are returned. AddForeignKey chains the Forms view
    /// from the base view and the Packages view from the Forms view, so each row also carries
    /// columns from both joined tables.
    /// </summary>
    private static void PrepareCursor(Database.Interfaces.ICursor cursor)
    {
      cursor.Specs.AddField(1);
      cursor.Specs.AddEqualCondition(5, true);

      var formView = cursor.Specs.BaseView.AddForeignKey("Forms", 1);
      formView.AddField(2);
      formView.AddField(3);
      formView.AddField(5);
      formView.AddField(8);

      var packageView = formView.AddForeignKey("Packages", 1);
      packageView.AddField(2);

      // Open is called last because all fields, conditions and joins must be registered on Specs
      // first.
      cursor.Open();
    }

    /// <summary>
    /// Read positions 1 to 6 follow the order of the six AddField calls: the base field, then the
    /// four form fields, then the package field. Reordering or adding AddField calls shifts every
    /// later read.
    /// </summary>
    private void ProcessRow(Database.Interfaces.ICursor cursor)
    {
      cursor.Read(1, out long objectId);
      cursor.Read(2, out int objectType);
      cursor.Read(3, out long parentId);
      cursor.Read(4, out string objectName);
      cursor.Read(5, out string desc);
      cursor.Read(6, out string parentName);

      Response.Results.Add(new ResultRow()
      {
        ObjectId = objectId,
        ObjectType = (UserObjectType)objectType,
        PackageId = parentId,
        ObjectName = objectName,
        Description = desc,
        PackageName = parentName,
      });
    }

    public class RequestInfo
    {
    }

    public class ResponseInfo : IResponse
    {
      public List<ResultRow> Results { get; private set; }
        = new List<ResultRow>();
      public bool Success { get; set; }
      public string UserErrorMessage { get; set; }
    }

    public sealed class ResultRow
    {
      public long ObjectId { get; set; }
      public UserObjectType ObjectType { get; set; }
      public long PackageId { get; set; }
      public string ObjectName { get; set; }
      public string Description { get; set; }
      public string PackageName { get; set; }
    }
  }
}
