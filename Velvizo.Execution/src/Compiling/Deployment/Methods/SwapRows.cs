/*
 * Compiled statement that swaps two rows of a table element by evaluating both row expressions and
 * applying a swap-rows delta through the document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods {
[Serializable]
internal sealed class SwapRows : ICompiledMethod {
	public string ElementId { get; set; }
	public ICompiledExpression Row1 { get; set; }
	public ICompiledExpression Row2 { get; set; }
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		DocumentController ctl = context.GetDocumentController();
		int row1 = (int)await this.Row1.Execute(context);
		int row2 = (int)await this.Row2.Execute(context);
		// Equal indices, e.g. 3 and 3, would make a no-op swap, so no delta is applied at all.
		if (row1 != row2) {
			DeltaSwapRows action = new DeltaSwapRows(this.ElementId) {
				Row1 = row1,
				Row2 = row2
			};
			ctl.Apply(action);
		}
		return StatementExecutionResult.None;
	}
}
}
