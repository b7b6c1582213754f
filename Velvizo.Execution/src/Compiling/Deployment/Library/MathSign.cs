/*
 * Evaluates its one Value sub-expression, converts the result to double and returns Math.Sign of
 * it as an integer cell.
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
	/// Yields -1, 0 or 1 for the sign of one compiled sub-expression; NaN throws.
	/// </summary>
	[Serializable] internal sealed class MathSign : ICompiledExpression
	{
		/// <summary>
		/// Backing field of Value; Execute dereferences it, so it must be set before Execute runs.
		/// </summary>
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            // Math.Sign on the double operand: -0.25 gives -1, 0 gives 0 and 3 gives 1.
            return (Cell)(int?)Math.Sign((double)await Value.Execute(context));
        }
    }
}
