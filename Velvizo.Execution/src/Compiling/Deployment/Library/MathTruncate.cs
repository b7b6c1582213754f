/*
 * Evaluates its one Value sub-expression, converts the result to double and returns it with the
 * fraction dropped, still as a double cell.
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
	/// Yields the integral part of one compiled sub-expression, dropping the fraction towards zero.
	/// </summary>
	[Serializable] internal sealed class MathTruncate : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            // Math.Truncate returns a double, so the cell holds a double: 2.7 gives 2.0 and -2.7
            // gives -2.0, never -3.
            return (Cell)Math.Truncate((double)await Value.Execute(context));
        }
    }
}
