/*
 * Computes a cosine: Execute awaits the child expression in Value, treats its double value as
 * radians, applies Math.Cos and returns the result as a Cell.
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
	[Serializable] internal sealed class MathCos : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        /// <summary>
        /// The input is in radians, not degrees. An input of pi gives -1, and 0 gives 1. Infinite
        /// or NaN inputs give NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            return (Cell)Math.Cos((double)await Value.Execute(context));
        }
    }
	
}
