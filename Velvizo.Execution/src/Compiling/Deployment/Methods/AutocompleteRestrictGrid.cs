using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

#nullable enable

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	/// <summary>Compiled method that toggles whether an autocomplete grid cell is required
	/// to match a list option.</summary>
	[Serializable]
	internal sealed class AutocompleteRestrictGrid : ICompiledMethod, ICompiledStatement
	{
		/// <summary>Base target element ID.</summary>
		public string ElementId { get; set; }
		/// <summary>Row expression.</summary>
		public ICompiledExpression Row { get; set; }
		/// <summary>Column expression.</summary>
		public ICompiledExpression Col { get; set; }
		/// <summary>Enable the option requirement.</summary>
		public bool Enable { get; set; }
		/// <summary>Applies the configured attribute change.</summary>
		public async Task<StatementExecutionResult> Execute(Running.IExecutionContext context)
		{
			// The row and column are evaluated in order, row first, so any side effects of the row
			// expression happen before the column's.
			var documentController = context.GetDocumentController();
			// The casts to int throw if either expression does not evaluate to a boxed int, and
			// then no update is applied.
			var target = new TableCellContentsTarget {
				ElementId = ElementId,
				Row = (int)await Row.Execute(context),
				Col = (int)await Col.Execute(context)
			};
			// The cell's contents are targeted directly through the base element ID, with no
			// per-cell element ID being created.
			var request = new DeltaEditAttribute {
				Target = target,
				Attribute = "choiceonly",
				Value = AutocompleteRestrict.GetValue(Enable)
			};
			documentController.Apply(request);
			return StatementExecutionResult.None;
		}
	}
}
