/*
 * Raises e to a power: Execute awaits the child expression held in Power, converts its Cell to
 * double, applies Math.Exp and wraps the result in a Cell.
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
	[Serializable] internal sealed class MathExp : ICompiledExpression
	{
		private ICompiledExpression power;

		public ICompiledExpression Power { [MethodImpl (MethodImplOptions.NoInlining)] get { return power; } [MethodImpl (MethodImplOptions.NoInlining)] set { power = value; } }

        /// <summary>
        /// Power must be set first. An input of 1 gives about 2.71828, and 0 gives 1. Inputs above
        /// roughly 709.78 overflow to positive infinity, and very negative inputs underflow to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            return (Cell)Math.Exp((double)await Power.Execute(context));
        }
    }
}
