using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// Rounds Value to Decimals places as a decimal, so the result is exact; a midpoint goes to
	/// the even digit, as in Math.Round.
	/// </summary>
	[Serializable] internal sealed class MathRound : ICompiledExpression
	{
		public ICompiledExpression Value { [MethodImpl (MethodImplOptions.NoInlining)] get; [MethodImpl (MethodImplOptions.NoInlining)] set; }

		public ICompiledExpression Decimals { [MethodImpl (MethodImplOptions.NoInlining)] get; [MethodImpl (MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)] public async Task<Cell> Execute(IExecutionContext context)
        {
            var value = (decimal)await Value.Execute(context);
            return (Cell)Math.Round(value, (int)await Decimals.Execute(context));
        }
    }
}
