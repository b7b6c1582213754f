/*
 * Reads the current row count of a document element, looked up by its stored id on every
 * execution, and yields that count as a cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Properties
{
  [Serializable]
  
  internal sealed class RowsProperty : ICompiledExpression
  {
    #region Properties

    public string ElementId { get; set; }

    #endregion

    #region Constructors

    public RowsProperty(string elementId)
    {
      ElementId = elementId;
    }

    #endregion

    #region Interface methods

    public Task<Cell> Execute(IExecutionContext context)
    {
      var element = context.GetElementById(ElementId);
      int rows = element.GetRowCount();
      // The count goes through int? before the Cell conversion; since it is already computed, a
      // completed task is returned.
      return Task.FromResult((Cell)(int?)rows);
    }

    #endregion

  }

}
