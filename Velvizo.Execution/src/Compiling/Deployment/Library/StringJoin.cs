using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// Joins the values of an array's children, in key order, with Delimiter between them; the
	/// inverse of StringSplit.
	/// </summary>
	[Serializable]
	internal sealed class StringJoin : ICompiledExpression
	{
		public int ArrayVariableId { get; set; }
		public bool ArrayLocal { get; set; }
		public ICompiledExpression Delimiter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var delimiter = (string)(Cell)await Delimiter.Execute(context);
			var array = context.GetArray(ArrayVariableId, ArrayLocal);
			return (Cell)string.Join(delimiter, array.Select(item => (string)item.Value.RootValue));
		}
	}
}
