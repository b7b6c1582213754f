#region Imports

using System;
using System.Collections.Generic;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Extensibility.Operation;
using Velvizo.Database.Interfaces;

#endregion

namespace Velvizo.ModelerEngine.Modules
  {
  /// <summary>
  /// Helps with the dropping of a module. The module's dependencies need to
  /// be dropped along with it. But when a dependency is dropped, the
  /// consumers need to get marked as needing recompilation.
  /// </summary>
  internal sealed class DependencyDropper
    {
    #region Private Fields

    readonly long _id;
    readonly ITransaction _tx;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tx">DB Transaction</param>
    /// <param name="id">Object Id of Object to drop</param>
    public DependencyDropper(ITransaction tx, long id)
      {
      _tx = tx;
      _id = id;
      }

    #endregion

    #region Public Methods

    /// <summary>
    /// Performs operations need to drop a module.
    /// </summary>
    public void Run()
      {
      // Consumers must be read before their dependency rows are deleted, or nothing would remain
      // to find them by.
      var ids = CollectInboundDependencies();

      DeleteDependencies();
      // A consumer with no Compiled row gets no new row here, because only an update is issued.
      MarkRecompileNeeded(ids);
      }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns the ids in field 1 (consumer) of Dependency rows whose field 2 (consumed) equals
    /// this module. The set removes duplicates, so each consumer is marked once.
    /// </summary>
    HashSet<long> CollectInboundDependencies()
      {
      var ids = new HashSet<long>();
      var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);

      long consumerId;

      using (var cursor = _tx.Parent.CreateCursor(tableId, 1, 0))
        {
        cursor.Specs.AddField(1);
        cursor.Specs.AddEqualCondition(2, _id);

        cursor.Open();

        while (cursor.Next())
          {
          cursor.Read(1, out consumerId);
          ids.Add(consumerId);
          }
        }

      return ids;
      }

    /// <summary>
    /// Deletes dependancies for this module. This should be
    /// called before the dropping of the module itself.
    /// </summary>
    void DeleteDependencies()
      {
      var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Dependency);

      var values = new List<WhereConditionSpecs>
        {
          new WhereConditionSpecs
            {
            FieldId = 2,
            Operator = CursorConditionOperator.Equal,
            Value = _id
            }
        };

      var table = _tx.GetTable(tableId);

      // Deletes every row where this module is the consumed side. Rows where it is the consumer
      // are left for the caller to remove.
      table.Editor.Delete(values);
      }

    /// <summary>
    /// Marks the compilation object for recompilation.
    /// </summary>
    void MarkRecompileNeeded(HashSet<long> ids)
      {
      foreach (var consumerId in ids)
        MarkRecompileNeeded(consumerId);
      }

    /// <summary>
    /// Marks the compilation object for recompilation.
    /// </summary>
    void MarkRecompileNeeded(long id)
      {
      var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
      var table = _tx.GetTable(tableId);

      // Sets only the error flag (field 4), which makes the consumer look failed until it is
      // compiled again. The other stored fields stay as they were.
      var values = new Dictionary<int, Extensibility.Operation.Cell>
        {
          { 1, id },
          { 4, true }
        };

      table.Editor.Update(values);
      }

    #endregion
    } //Class
  }   //Namespace
