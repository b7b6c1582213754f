/*
 * Evaluates the expression held in Text, casts its result to a string and returns a cell holding
 * that string with only its leading white space removed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class StringTrimStart : ICompiledExpression
	{
		private ICompiledExpression text;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// Trailing and inner white space stay untouched, so "  a b  " becomes "a b  ".
			return (Cell)((string)await text.Execute(context)).TrimStart();
		}

		public ICompiledExpression Text
		{ [MethodImpl(MethodImplOptions.NoInlining)] get => text;
			 [MethodImpl(MethodImplOptions.NoInlining)] set => text = value;
		}
	}
}
