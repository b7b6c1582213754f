/*
 * Empties a combo element by applying a clear-contents delta to an element target, the same delta
 * that ClearElementContent builds. It returns an already-completed task because nothing is
 * awaited.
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
  internal sealed class ComboClear : ICompiledMethod
  {
    public string ElementId { get; set; }

    public Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      DocumentController documentController = context.GetDocumentController();
      // No row or column is given, so the delta covers the whole element.
      DeltaClearContents delta = new DeltaClearContents()
      {
        Target = new ElementTarget(ElementId)
      };
      documentController.Apply(delta);
      return Task.FromResult(StatementExecutionResult.None);
    }
  }
}
