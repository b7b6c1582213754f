/*
 * Tests two compiled operands for equality with the Cell equality operator. It awaits the left
 * side first and passes only that result through Cell.NonNull.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledEqual : ICompiledExpression
    {
        public ICompiledExpression LeftSide { get; set; }
        public ICompiledExpression RightSide { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            Cell a = Cell.NonNull(await LeftSide.Execute(context)),
                b = await RightSide.Execute(context);
            return a == b;
        }
    }
}
