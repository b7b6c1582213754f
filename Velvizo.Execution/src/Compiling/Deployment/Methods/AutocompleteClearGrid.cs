/*
 * Clears the lookup list of an element inside a grid cell. RowIndex and ColIndex are evaluated in
 * that order and each result is cast to int. The two values go into a TableCellContentsTarget
 * together with ElementId, and a DeltaClearLookup with that target is applied through the document
 * controller. Unlike AutocompleteAddItemGrid, it never calls GridCommon.EnsureElementId. The cell
 * is addressed by the raw ElementId plus its position.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Extensibility;
using System.Runtime.CompilerServices;
using System.Data.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[Serializable]
	internal sealed class AutocompleteClearGrid: ICompiledCellMethod, ICompiledStatement
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public AutocompleteClearGrid ()
		{
		}

		string elementIdField;
		public string ElementId {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return elementIdField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { elementIdField = value; }
		}
		ICompiledExpression rowIndexField;
		public ICompiledExpression RowIndex {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return rowIndexField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { rowIndexField = value; }
		}
		ICompiledExpression colIndexField;
		public ICompiledExpression ColIndex {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return colIndexField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { colIndexField = value; }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public async Task<StatementExecutionResult> Execute (IExecutionContext context)
		{
			var documentController = context.GetDocumentController ();
			var clear = new DeltaClearLookup ();
			// The cell position travels inside the target here, whereas the add form resolves it
			// to a single element id.
			var target = new TableCellContentsTarget ();
			target.ElementId = ElementId;
			var row = await RowIndex.Execute (context);
			// The explicit cast to int requires the row result to convert to int; the column is
			// evaluated only after this.
			target.Row = (int)row;
			var col = await ColIndex.Execute (context);
			target.Col = (int)col;
			clear.Target = target;
			// The delta is applied only after both indexes are computed; if either expression
			// throws, nothing is cleared.
			documentController.Apply (clear);
			return StatementExecutionResult.None;
		}
	}
}
