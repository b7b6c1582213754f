/*
 * Compiled statement that appends empty td elements to one row of a table element. Execute
 * evaluates the row index expression first and the count expression second. ApplyAddCells then
 * applies one insert-child delta per cell through the document controller, and every delta shares
 * the same row target.
 */
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[System.Serializable]
	internal sealed class AddCells : ICompiledMethod, ICompiledStatement
	{
		public string ElementId {
			get;
			set;
		}

		public ICompiledExpression RowIndex {
			get;
			set;
		}

		public ICompiledExpression Count {
			get;
			set;
		}

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			DocumentController controller = context.GetDocumentController();
			TableRowTarget rowTarget = new TableRowTarget {
				ElementId = ElementId,
				Row = (int) (await RowIndex.Execute(context))
			};

			var count = (int) (await Count.Execute(context));

			ApplyAddCells(controller, count, rowTarget);

			return StatementExecutionResult.None;
		}

		private static void ApplyAddCells(DocumentController controller, int count, TableRowTarget target)
		{
			// A count of zero or less skips the loop and changes nothing. Each pass builds a new
			// element, so no node object is inserted twice.
			for (var i = 0; i < count; i++) {
				var deltaInsertChild = new DeltaInsertChild {
					Target = target,
					Node = new VirtualElement("", controller.Document, "td"),
					Position = -1 
				};

				controller.Apply(deltaInsertChild);
			}
		}
	}
}
