/*
 * Evaluates a text expression and then a start index, and returns the extracted substring as a
 * cell. A length expression is evaluated only when OptionalLength has been assigned, and always
 * after the start.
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
	internal sealed class StringSubstring : ICompiledExpression
	{
		private ICompiledExpression text;
		private ICompiledExpression start;
		private ICompiledExpression optionalLength;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			string txt = (string)await text.Execute(context);
			int first = (int)await start.Execute(context);
			// A null OptionalLength selects the one-argument overload, so "hello" with start 1
			// gives "ello", while a length of 3 gives "ell". A start or length falling outside the
			// string makes Substring throw ArgumentOutOfRangeException.
			return (Cell)(optionalLength == null ? txt.Substring(first) : txt.Substring(first, (int)await optionalLength.Execute(context)));
		}

		public ICompiledExpression Text
		{ [MethodImpl(MethodImplOptions.NoInlining)] get => text;
			 [MethodImpl(MethodImplOptions.NoInlining)] set => text = value;
		}

		public ICompiledExpression Start
		{ [MethodImpl(MethodImplOptions.NoInlining)] get => start;
			 [MethodImpl(MethodImplOptions.NoInlining)] set => start = value;
		}

		public ICompiledExpression OptionalLength
		{ [MethodImpl(MethodImplOptions.NoInlining)] get => optionalLength;
			 [MethodImpl(MethodImplOptions.NoInlining)] set => optionalLength = value;
		}
	}
}
