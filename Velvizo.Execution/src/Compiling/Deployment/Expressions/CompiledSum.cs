using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    /// <summary>
    /// Represents a sum.
    /// </summary>
    [Serializable()]
    sealed class CompiledSum
        : ICompiledExpression
    {
        /// <summary>
        /// The left operand.
        /// </summary>
        public ICompiledExpression LeftOperand { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The right operand.
        /// </summary>
        public ICompiledExpression RightOperand { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)] public CompiledSum(ICompiledExpression left, ICompiledExpression right)
        {
            LeftOperand = left;
            RightOperand = right;
        }

        /// <summary>
        /// Executes the operation and returns a value.
        /// </summary>
        /// <param name="context">The excecution context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            // The left value is made non-null before adding, while the right value is used exactly
            // as it comes back; swapping the operands can therefore change the result.
            var Left = Cell.NonNull(await LeftOperand.Execute(context));
            // Left is evaluated and awaited fully before right starts, keeping evaluation order
            // fixed from left to right.
            var Right = await RightOperand.Execute(context);

            return Left + Right;
        }
    }
}
