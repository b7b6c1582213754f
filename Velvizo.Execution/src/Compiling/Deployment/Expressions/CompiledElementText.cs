/*
 * Returns the text of the virtual element with this ID, looked up in the context on each run,
 * wrapped in an already completed task.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledElementText : ICompiledExpression
    {
        public CompiledElementText(string elementId) => ElementId = elementId;

        public string ElementId { get; set; }

        public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(context.GetElementById(ElementId).GetText());
    }
}
