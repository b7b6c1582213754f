/*
 * Builds a FormCompileBuffer for one form by merging the package and name data of its ObjectRecord
 * with the stored form's HTML, code, favicon, main flag and title, plus the ids of its styles.
 * Load reads the form record and then queries the FormStyle table, both through the connection
 * given at construction rather than a transaction.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Modules
{
    internal sealed class FormBufferLoader
    {
    #region Private Fields

    readonly IConnection _db;
    readonly ObjectRecord _record;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of FormBufferLoader with data from a form
    /// record.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="record">Record of a Form object in the Solution DB.</param>
    public FormBufferLoader
    (
      IConnection db,
      ObjectRecord record
    )
      {
      _db = db;
      _record = record;
      }

    /// <summary>
    /// Loads the form's compile buffer.
    /// </summary>
    public FormCompileBuffer Load()
      {
      var form = FormRecord.LoadFromSolution(_db, _record.Id);

      return new FormCompileBuffer

        {
        PackageId = _record.PackageId,
        PackageName = _record.PackageName,
        Name = _record.Name,
        Id = _record.Id,
        BodyOuterHtml = form.BodyOuterHtml,
        Code = form.SourceCode,
        Favicon = form.Favicon,
        Main = form.Main,
        Title = form.Title,
        Styles = LoadStyleRecords()
      };
    }

    List<long> LoadStyleRecords()
      {
      var rtn = new List<long>();

      var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.FormStyle);

      long styleId;

      // The cursor fetches fields 1 to 3 of each FormStyle row whose field 1 equals the form id,
      // but only field 3 is kept, in cursor order; a form with no styles yields an empty list.
      using (var cursor = _db.CreateCursor(tableId, 0, 0))
        {
        cursor.Specs.AddFieldRange(1, 3);
        cursor.Specs.AddEqualCondition(1, _record.Id);

        cursor.Open();

        while (cursor.Next())
          {
          cursor.Read(3, out styleId);
          rtn.Add(styleId);
          }
        }

      return rtn;
      }

    #endregion
    }
}
