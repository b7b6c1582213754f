/*
 * The grid form of AutocompleteAddItem: it adds one lookup item to an element inside a grid cell.
 * Execute first evaluates RowIndex and ColIndex and casts each result to int. It passes them with
 * ElementId to GridCommon.EnsureElementId, and the id that call returns becomes the ElementTarget.
 * Key, Title and Subtitle are then evaluated and converted as in AutocompleteAddItem, placed in a
 * DeltaAddLookupItem and applied through the document controller. Title takes the role that Text
 * has there.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[Serializable]
	internal sealed class AutocompleteAddItemGrid: ICompiledCellMethod, ICompiledStatement
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public AutocompleteAddItemGrid ()
		{
		}

		string elementIdField;
		public string ElementId {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return elementIdField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { elementIdField = value; }
		}
		/// <summary>
		/// Expression for the row of the target cell; its result must support an explicit
		/// conversion to int.
		/// </summary>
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
		ICompiledExpression keyField;
		public ICompiledExpression Key {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return keyField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { keyField = value; }
		}
		ICompiledExpression titleField;
		public ICompiledExpression Title {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return titleField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { titleField = value; }
		}
		ICompiledExpression subtitleField;
		public ICompiledExpression Subtitle {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return subtitleField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { subtitleField = value; }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public async Task<StatementExecutionResult> Execute (IExecutionContext context)
		{
			var documentController = context.GetDocumentController ();
			var row = await RowIndex.Execute (context);
			// Row and column are evaluated before the key, title and subtitle, so their effects
			// happen first.
			var rowIndex = (int)row;
			var col = await ColIndex.Execute (context);
			var colIndex = (int)col;
			// The target uses the id returned here, not ElementId itself, which is only one input
			// together with the cell position.
			var elementId = GridCommon.EnsureElementId (context, ElementId, rowIndex, colIndex);
			var add = new DeltaAddLookupItem ();
			add.Target = new ElementTarget (elementId);
			// The key is stored with Cell.ToStoredString; the title and subtitle are converted
			// with Cell.ToLocaleString.
			var key = await Key.Execute (context);
			add.Key = Cell.ToStoredString (key);
			var title = await Title.Execute (context);
			// Title fills Description, the field that Text fills in AutocompleteAddItem.
			add.Description = Cell.ToLocaleString (title);
			var subtitle = await Subtitle.Execute (context);
			add.Subtitle = Cell.ToLocaleString (subtitle);
			// Applied only after every expression has finished; an exception in any of them stops
			// Execute before this point.
			documentController.Apply (add);
			return StatementExecutionResult.None;
		}
	}
}
