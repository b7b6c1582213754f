/*
 * Rounds a number upward: Execute awaits the child expression in Value, converts the Cell to
 * double, applies Math.Ceiling and wraps the whole-number double back into a Cell.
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
	[Serializable] internal sealed class MathCeiling : ICompiledExpression
	{
		private ICompiledExpression numeric;

		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get { return numeric; } [MethodImpl (MethodImplOptions.NoInlining)] set { numeric = value; } }

        /// <summary>
        /// Rounding goes toward positive infinity, so 2.1 becomes 3 and -2.5 becomes -2. The result
        /// stays a double, so no integer overflow can occur.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            return (Cell)Math.Ceiling((double)await Value.Execute(context));
        }
    }
	
}
