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
	/// <summary>Compiled method that selects the list item matching a value key and text.</summary>
	[Serializable]
	internal sealed class AutocompleteSetValue : ICompiledMethod, ICompiledStatement
	{
		/// <summary>Target element ID.</summary>
		public string ElementId { get; set; }
		/// <summary>Value key expression.</summary>
		public ICompiledExpression ValueKey { get; set; }
		/// <summary>Display text expression.</summary>
		public ICompiledExpression Text { get; set; }
		/// <summary>Initializes a new instance.</summary>
		public AutocompleteSetValue(string elementId, ICompiledExpression valueKey, ICompiledExpression text)
		{
			ElementId = elementId;
			ValueKey = valueKey;
			Text = text;
		}
		/// <summary>Applies the configured selection change.</summary>
		public async Task<StatementExecutionResult> Execute(Running.IExecutionContext context)
		{
			// ValueKey is evaluated before Text, so their side effects happen in that order.
			var documentController = context.GetDocumentController();
			// The key is converted with the stored-string form, so it stays independent of
			// culture. The text uses the locale form, because it is what the user sees.
			var request = new DeltaSetSelection {
				Target = new ElementTarget(ElementId),
				ValueKey = Cell.ToStoredString(await ValueKey.Execute(context)),
				Text = Cell.ToLocaleString(await Text.Execute(context))
			};
			// A single selection update carries both key and text, so the page never shows a key
			// without its text.
			documentController.Apply(request);
			return StatementExecutionResult.None;
		}
	}
}
