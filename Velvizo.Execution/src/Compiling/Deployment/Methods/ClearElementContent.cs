/*
 * Clears one element's contents by applying a clear-contents delta aimed at an element target.
 * Nothing is evaluated, so the method finishes synchronously.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class ClearElementContent : ICompiledMethod
  {
    public string ElementId { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      // An element target names no row or column, unlike the cell target used for table cells.
      DeltaClearContents delta = new DeltaClearContents()
      {
        Target = new ElementTarget(ElementId)
      };
      context.GetDocumentController().Apply(delta);
      return Task.FromResult(StatementExecutionResult.None);
    }
  }
}
