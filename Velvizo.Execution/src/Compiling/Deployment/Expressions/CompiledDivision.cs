/*
 * Divides the result of one compiled operand by the result of another. Both operands are given to
 * the constructor and are evaluated in order against the same execution context.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledDivision  : ICompiledExpression
    {
        public CompiledDivision(ICompiledExpression left, ICompiledExpression right)
        {
            LeftOperand = left;
            RightOperand = right;
        }

        public ICompiledExpression LeftOperand { get; set; }
    
        public ICompiledExpression RightOperand { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // Only the left result passes through Cell.NonNull. The right result is used as
            // returned, and the Cell division operator decides what a zero divisor gives.
            Cell x = Cell.NonNull(await LeftOperand.Execute(context)),
                y = await RightOperand.Execute(context);
            return x / y;
        }
    }
}
