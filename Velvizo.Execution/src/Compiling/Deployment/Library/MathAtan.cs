/*
 * Computes an arc tangent in radians: Execute awaits the child expression in Value, converts its
 * Cell to double, applies Math.Atan and casts the angle back to Cell.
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
	[Serializable] internal sealed class MathAtan : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        /// <summary>
        /// Any finite input is accepted, and the result lies strictly between -pi/2 and pi/2. An
        /// input of 1 gives about 0.7854, and positive infinity gives pi/2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            return (Cell)Math.Atan((double)await Value.Execute(context));
        }
    }
	
}
