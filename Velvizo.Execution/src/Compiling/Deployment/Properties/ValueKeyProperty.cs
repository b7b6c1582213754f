/*
 * Compiled expression that looks up an element by its stored id in the execution context and
 * returns that element's ValueKey, cast to Cell, in an already completed task.
 */
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Properties
{
	[System.Serializable]
	internal sealed class ValueKeyProperty : ICompiledExpression
	{
		public string ElementId {
			get;
			set;
		}

		public ValueKeyProperty(string elementId)
		{
			ElementId = elementId;
		}

		public Task<Cell> Execute(IExecutionContext context)
		{
			return Task.FromResult((Cell) context.GetElementById(ElementId).ValueKey);
		}
	}
}
