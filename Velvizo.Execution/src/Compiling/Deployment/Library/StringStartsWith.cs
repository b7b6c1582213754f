/*
 * Evaluates two child expressions in turn, text before value, and returns a nullable boolean cell
 * telling whether the first string begins with the second. Both children must be assigned through
 * the properties before Execute runs.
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
	internal sealed class StringStartsWith : ICompiledExpression
	{
		private ICompiledExpression text;
		private ICompiledExpression value;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			string txt = (string)await text.Execute(context);
			string val = (string)await value.Execute(context);
			// The single-argument overload compares using the current culture, and an empty prefix
			// always matches, so "abc" with "" yields true.
			return (Cell)(bool?)txt.StartsWith(val);
		}

		public ICompiledExpression Text
		{ [MethodImpl(MethodImplOptions.NoInlining)] get => text;
			 [MethodImpl(MethodImplOptions.NoInlining)] set => text = value;
		}

		public ICompiledExpression Value
		{ [MethodImpl(MethodImplOptions.NoInlining)] get => value;
			 [MethodImpl(MethodImplOptions.NoInlining)] set => this.value = value;
		}
	}
}
