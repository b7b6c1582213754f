/*
 * Returns the child node count of the element with the given id, wrapped in an already-completed
 * task because nothing is awaited.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class ComponentCount : ICompiledExpression
  {
    public string ElementId { get; set; }
    public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(context.GetElementById(ElementId).ChildNodes.Count);
  }
}
