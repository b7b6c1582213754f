using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class StringLastIndexOf : ICompiledExpression
	{
		public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Searching { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression OptionalStartIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			// As in StringIndexOf, the search text is evaluated before the text being searched.
			var searching = (string)(Cell)await Searching.Execute(context);
			var text = (string)(Cell)await Text.Execute(context);
			if (OptionalStartIndex is null)
				return (Cell)(int?)text.LastIndexOf(searching);
			// The search runs backwards from the start index, which must lie inside the text.
			var startIndex = (int)(Cell)await OptionalStartIndex.Execute(context);
			return (Cell)(int?)text.LastIndexOf(searching, startIndex);
		}
	}
}
