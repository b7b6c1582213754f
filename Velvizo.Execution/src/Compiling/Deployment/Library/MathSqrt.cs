/*
 * Evaluates its one Value sub-expression, converts the result to double and returns its square
 * root as a double cell.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// Yields the square root of one compiled sub-expression; a negative operand gives NaN.
	/// </summary>
	[Serializable] internal sealed class MathSqrt : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            // Math.Sqrt on the double operand: 9 gives 3, 2 gives about 1.4142, and positive
            // infinity gives positive infinity.
            return (Cell)Math.Sqrt((double)await Value.Execute(context));
        }
    }
}
