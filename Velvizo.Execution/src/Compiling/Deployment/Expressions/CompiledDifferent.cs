/*
 * Returns whether two compiled operands differ, using the Cell inequality operator; only the left
 * result goes through Cell.NonNull.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledDifferent : ICompiledExpression
    {
        public ICompiledExpression LeftSide { get; set; }
        public ICompiledExpression RightSide { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // The left side is awaited before the right starts, so its effects on the context
            // happen first.
            Cell x = Cell.NonNull(await LeftSide.Execute(context)),
                y = await RightSide.Execute(context);
            return x != y;
        }
    }
}
