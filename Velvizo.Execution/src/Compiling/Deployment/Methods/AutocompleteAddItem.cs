/*
 * A compiled statement that adds one item to the lookup list of the element named by ElementId.
 * Execute evaluates Key, Text and Subtitle in that order against the execution context. It turns
 * the key into its stored string form and the two display values into locale strings, then packs
 * them into a DeltaAddLookupItem. The delta is applied through the context's document controller.
 * Execute calls each expression directly, so all three must be set before it runs.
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
	internal sealed class AutocompleteAddItem: ICompiledMethod, ICompiledStatement
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public AutocompleteAddItem ()
		{
		}

		/// <summary>
		/// Identifier of the element whose lookup gets the item; it is used unchanged as the
		/// ElementTarget.
		/// </summary>
		string elementIdField;
		public string ElementId {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return elementIdField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { elementIdField = value; }
		}
		/// <summary>
		/// Its result is stored with Cell.ToStoredString, unlike the text and subtitle, which are
		/// converted for display.
		/// </summary>
		ICompiledExpression keyField;
		public ICompiledExpression Key {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return keyField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { keyField = value; }
		}
		ICompiledExpression textField;
		public ICompiledExpression Text {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return textField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { textField = value; }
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
			var add = new DeltaAddLookupItem ();
			add.Target = new ElementTarget (ElementId);
			// Each expression is awaited before the next starts, so their effects happen in order
			// key, text, subtitle.
			var key = await Key.Execute (context);
			add.Key = Cell.ToStoredString (key);
			var text = await Text.Execute (context);
			// The Text result goes into the delta's Description field.
			add.Description = Cell.ToLocaleString (text);
			var subtitle = await Subtitle.Execute (context);
			add.Subtitle = Cell.ToLocaleString (subtitle);
			// The delta is applied only after all three expressions have finished; if one throws,
			// nothing is added.
			documentController.Apply (add);
			return StatementExecutionResult.None;
		}
	}
}
