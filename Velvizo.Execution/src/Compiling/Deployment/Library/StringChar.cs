/*
 * Evaluates Number, converts it to int and returns the single character with that UTF-16 code as a
 * text cell.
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
	/// The one-character text whose character code is Number.
	/// </summary>
	[Serializable]
	internal sealed class StringChar : ICompiledExpression
	{
		public ICompiledExpression Number { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var number = (int)(Cell)await Number.Execute(context);
			// Converting one char to a string gives text of length 1: 65 gives "A" and 233 gives
			// "é".
			return (Cell)((char)number).ToString();
		}
	}
}
