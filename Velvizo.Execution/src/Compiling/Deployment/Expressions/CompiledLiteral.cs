/*
 * Wraps a Cell fixed at construction. Every execution ignores the context and returns that same
 * value as an already completed task.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	sealed class CompiledLiteral : ICompiledExpression
	{
		public CompiledLiteral(Cell value)
		{
			Value = value;
		}

		public Cell Value { get; set; }

		public Task<Cell> Execute(IExecutionContext context) => Task.FromResult(Value);
	}
}
