using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    /// <summary>
    /// Represents a subtraction.
    /// </summary>
    [Serializable()]
    sealed class CompiledSubtraction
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


        [MethodImpl(MethodImplOptions.NoInlining)] public CompiledSubtraction(ICompiledExpression left, ICompiledExpression right)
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
            // The left value is forced non-null before the operator runs, so a null left operand
            // takes part as whatever Cell.NonNull yields; the right value is passed through as
            // returned.
            var Left = Cell.NonNull(await LeftOperand.Execute(context));
            // Operands are awaited one after the other, left first, so any side effects in the
            // context happen in that order.
            var Right = await RightOperand.Execute(context);

            return Left - Right;
        }
    }
}
