/*
 * Computes an absolute value: Execute awaits the child expression in Value, casts its Cell to
 * double, applies Math.Abs and casts the result back to Cell.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable] internal sealed class MathAbs : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        /// <summary>
        /// Value must be set before Execute runs, or the call on null throws. A child result of
        /// -3.5 gives 3.5, and NaN stays NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            return (Cell)Math.Abs((double)await Value.Execute(context));
        }
    }
	
}
