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
	/// <summary>Compiled method that selects the grid list item matching a value key and text.</summary>
	[Serializable]
	internal sealed class AutocompleteSetValueGrid : ICompiledMethod, ICompiledStatement
	{
		/// <summary>Base target element ID.</summary>
		public string ElementId { get; set; }
		/// <summary>Row index expression.</summary>
		public ICompiledExpression RowIndex { get; set; }
		/// <summary>Column index expression.</summary>
		public ICompiledExpression ColIndex { get; set; }
		/// <summary>Value key expression.</summary>
		public ICompiledExpression ValueKey { get; set; }
		/// <summary>Display text expression.</summary>
		public ICompiledExpression Text { get; set; }
		/// <summary>Applies the configured selection change.</summary>
		public async Task<StatementExecutionResult> Execute(Running.IExecutionContext context)
		{
			var documentController = context.GetDocumentController();
			// The casts to int throw on any non-int result, before any element ID is ensured or
			// any update is sent.
			var row = (int)await RowIndex.Execute(context);
			var col = (int)await ColIndex.Execute(context);
			// Unlike AutocompleteRestrictGrid, the selection targets the cell's own edit element
			// by its ID. That ID is obtained from the row and column before the request is built.
			var editElementId = GridCommon.EnsureElementId(context, ElementId, row, col);
			// ValueKey is evaluated before Text, and only after the cell's element ID is ensured.
			var request = new DeltaSetSelection {
				Target = new ElementTarget(editElementId),
				ValueKey = Cell.ToStoredString(await ValueKey.Execute(context)),
				Text = Cell.ToLocaleString(await Text.Execute(context))
			};
			documentController.Apply(request);
			return StatementExecutionResult.None;
		}
	}
}
