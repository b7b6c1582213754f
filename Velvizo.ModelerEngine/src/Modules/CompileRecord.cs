#region ============================================================= IMPORTS

using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Transport;

#endregion

namespace Velvizo.ModelerEngine.Modules
  {
  /// <summary>
  /// Compilation record of a module, stored in the Compiled table.
  /// </summary>
  internal sealed class CompileRecord
    {
    #region Properties

    /// <summary>
    /// Object Id (PK and FK to Module)
    /// </summary>
    public long ObjectId
      { get; set; }

    /// <summary>
    /// Last Modified TimeStamp
    /// </summary>
    public DateTime TimeStamp
      { get; set; }

    /// <summary>
    /// Compiled byte array (after Auto-Compilation)
    /// </summary>
    public byte[] Binary
      { get; set; }

    /// <summary>
    /// Compiled Code contains Errors
    /// </summary>
    public bool HasErrors
      { get; set; }

    /// <summary>
    /// Module has Main routine
    /// </summary>
    public bool Main
      { get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="objectId">Object id</param>
    /// <param name="timeStamp">Timestamp</param>
    public CompileRecord(long objectId, DateTime timeStamp)
      {
      // Starts as an empty array rather than null, so a record saved without a compiled binary
      // still writes a value for field 3.
      Binary = new byte[0];
      ObjectId = objectId;
      TimeStamp = timeStamp;
      }

    #endregion

    #region Save Methods

    /// <summary>
    /// Save function (Inserts a new row to database)
    /// </summary>
    public void SaveAsNew(ITransaction tx)
      {
      // Writes all five fields; the row key is field 1, the object id, so at most one compile
      // record exists per module.
      GenerateValues(out var values, out var tableId);

      var table = tx.GetTable(tableId);

      long id;
      // The id the insert returns is not used, because the row is keyed by ObjectId.
      table.Editor.Insert(values, out id);
      }

    /// <summary>
    /// Save update function (Replaces row in database)
    /// </summary>
    public void SaveUpdate(ITransaction tx)
      {
      // Replaces every field, including the timestamp and binary, with this instance's values.
      GenerateValues(out var values, out var tableId);

      var table = tx.GetTable(tableId);
      table.Editor.Update(values);
      }

    /// <summary>
    /// DB Entry saving for Module compilation with Errors
    /// </summary>
    public static void SaveCompiledWithErrors(ITransaction tx, Velvizo.Execution.SyntaxTree.Blocks.Module module)
      {
      // Only fields 1, 4 and 5 are set, so the stored timestamp and binary are left as they were
      // and the error flag is raised. This assumes the Compiled row for the module already exists.
      var values = new Dictionary<int, Extensibility.Operation.Cell>
        {
          { 1, module.Id },
          { 4, true },
          { 5, module.Main }
        };
      var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);

      var table = tx.GetTable(tableId);
      table.Editor.Update(values);
      }

    /// <summary>
    /// Field numbers are column positions in the Compiled table: 1 id, 2 timestamp, 3 binary, 4
    /// error flag, 5 main flag.
    /// </summary>
    void GenerateValues(out Dictionary<int, Extensibility.Operation.Cell> values, out long tableId)
      {
      values = new Dictionary<int, Extensibility.Operation.Cell>
        {
          { 1, ObjectId },
          { 2, TimeStamp },
          { 3, Binary },
          { 4, HasErrors },
          { 5, Main }
        };
      tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
      }

    #endregion
    } //Class
  }   //Namespace
