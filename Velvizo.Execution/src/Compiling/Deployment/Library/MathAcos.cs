/*
 * Computes an arc cosine in radians: Execute awaits the child expression in Value, converts its
 * Cell to double, applies Math.Acos and wraps the angle back into a Cell.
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
	[Serializable] internal sealed class MathAcos : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        /// <summary>
        /// Math.Acos returns NaN for inputs outside -1 to 1. An input of 0.5 gives about 1.0472,
        /// and -1 gives pi.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            return (Cell)Math.Acos((double)await Value.Execute(context));
        }
    }
	
}
