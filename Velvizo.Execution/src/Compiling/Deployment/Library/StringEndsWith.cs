using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// Expression node that reports whether the text operand ends with the value operand; the text
	/// operand is evaluated before the value operand.
	/// </summary>
	[Serializable]
	internal sealed class StringEndsWith : ICompiledExpression
	{
		public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			string txt = (string)await Text.Execute(context);
			string val = (string)await Value.Execute(context);
			// Culture-sensitive like StringStartsWith, so an empty value always yields true.
			return (Cell)(bool?)txt.EndsWith(val);
		}
	}
}
