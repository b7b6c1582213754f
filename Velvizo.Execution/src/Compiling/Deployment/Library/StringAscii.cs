using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// The character code of the first character of the text; empty text throws.
	/// </summary>
	[Serializable]
	internal sealed class StringAscii : ICompiledExpression
	{
		public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var text = (string)(Cell)await Text.Execute(context);
			return (Cell)(int?)text[0];
		}
	}
}
