/*
 * Compiled statement that inserts table rows into the element named by ElementId. Both count
 * expressions are evaluated once, before any change. Then one insert-row delta per row is applied
 * through the document controller.
 */
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[System.Serializable]
	internal sealed class AddRows : ICompiledMethod, ICompiledStatement
	{
		public string ElementId {
			get;
			set;
		}

		public ICompiledExpression RowCount {
			get;
			set;
		}

		public ICompiledExpression ColumnCount {
			get;
			set;
		}

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			DocumentController controller = context.GetDocumentController();

			var rowCount = (int) (await RowCount.Execute(context));
			var columnCount = (int) (await ColumnCount.Execute(context));

			// For example, rowCount 3 and columnCount 2 apply three deltas, each with Row -1 and
			// Columns 2. A rowCount of zero or less applies none.
			for (var row = 0; row < rowCount; row++) {
				var insert = new DeltaInsertRow(ElementId) {
					Row = -1,
					Columns = columnCount
				};

				controller.Apply(insert);
			}

			return StatementExecutionResult.None;
		}
	}
}
