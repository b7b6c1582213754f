/*
 * Sets or clears a table cell's checked state. It evaluates the row and column expressions into a
 * TableCellContentsTarget, locates that target in the controller's document, then evaluates Value
 * as a bool. BuildDelta turns that bool into an attribute delta, which is applied through the
 * document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[Serializable]
	internal sealed class SetCellChecked : ICompiledStatement
	{
		public string ElementId { get; set; }
		public ICompiledExpression RowIndex { get; set; }
		public ICompiledExpression ColIndex { get; set; }
		public ICompiledExpression Value { get; set; }

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			DocumentController controller = context.GetDocumentController();

			TableCellContentsTarget target;
			target = new TableCellContentsTarget();
			target.ElementId = ElementId;
			// Each index result is unboxed with a cast, so a value that is not a boxed int throws
			// InvalidCastException before any delta is built.
			target.Row = (int) (await RowIndex.Execute(context));
			target.Col = (int) (await ColIndex.Execute(context));
			target.Locate(controller.Document);

			bool value = ( bool ) (await Value.Execute(context));
			IDelta delta = BuildDelta(value, target);
			controller.Apply(delta);

			return StatementExecutionResult.None;
		}

		/// <summary>
		/// True gives a DeltaAddAttribute and false a DeltaRemoveAttribute, both naming "checked"
		/// on the same target.
		/// </summary>
		private IDelta BuildDelta(bool value, IDeltaTarget target)
		{
			if (value)
			{
				var addAttribute = new DeltaAddAttribute();
				addAttribute.Attribute = "checked";
				addAttribute.Target = target;
				return addAttribute;
			}
			else
			{
				var removeAttribute = new DeltaRemoveAttribute();
				removeAttribute.Attribute = "checked";
				removeAttribute.Target = target;
				return removeAttribute;
			}
		}
	}
}
