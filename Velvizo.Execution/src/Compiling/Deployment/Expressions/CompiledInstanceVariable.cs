/*
 * Reads an instance variable by numeric ID from the execution context, passing false as the second
 * argument, and wraps the synchronous result in a completed task.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledInstanceVariable : ICompiledExpression
    {
        public CompiledInstanceVariable(int variableId) => VariableId = variableId;

        public int VariableId { get; }

        public Task<Cell> Execute(IExecutionContext context) => Task.FromResult<Cell>(context.GetVariableValue(VariableId, false));
    }
}
