/*
 * Looks up a local variable by its numeric id in the execution context on every run. It returns
 * the value as an already completed task, without awaiting anything.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
	[Serializable]
	sealed class CompiledLocalVariable : ICompiledExpression
	{
		public CompiledLocalVariable(int variableId)
		{
			VariableId = variableId;
		}

		public int VariableId { get; }

		public Task<Cell> Execute(IExecutionContext context) => Task.FromResult(context.GetVariableValue(VariableId, true));
	}
}
