/*
 * Multiplies the results of two compiled expressions with Cell's multiplication operator,
 * evaluating the left operand fully before the right one.
 */
using System;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling;
using System.Threading.Tasks;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledProduct : ICompiledExpression
    {
        public ICompiledExpression LeftOperand { get; set; }
        public ICompiledExpression RightOperand { get; set; }

        public CompiledProduct(ICompiledExpression left, ICompiledExpression right)
        {
            LeftOperand = left;
            RightOperand = right;
        }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // Only the left result goes through Cell.NonNull. The right result is passed to the
            // operator exactly as returned.
            var c1 = Cell.NonNull(await LeftOperand.Execute(context));
            var c2 = await RightOperand.Execute(context);
            return c1 * c2;
        }
    }
}
