using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

#nullable enable

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	/// <summary>Compiled method that toggles whether an autocomplete-supplied element
	/// is required to match a list option.</summary>
	[Serializable]
	internal sealed class AutocompleteRestrict : ICompiledMethod, ICompiledStatement
	{
		/// <summary>Target element ID.</summary>
		public string ElementId { get; set; }
		/// <summary>Restrict (true) or relax (false).</summary>
		public bool Restrict { get; set; }
		/// <summary>Applies the configured attribute change.</summary>
		public Task<StatementExecutionResult> Execute(Running.IExecutionContext context)
		{
			// Nothing is awaited, so the result is wrapped with Task.FromResult instead of marking
			// the method async.
			var documentController = context.GetDocumentController();
			var target = new DeltaEditAttribute {
				Target = new ElementTarget(ElementId),
				Attribute = "choiceonly",
				Value = GetValue(Restrict)
			};
			documentController.Apply(target);
			return Task.FromResult(StatementExecutionResult.None);
		}

		/// <summary>
		/// Shared with AutocompleteRestrictGrid so both send the same attribute value. Restricting
		/// sets the value to the attribute's own name; relaxing sends an empty value.
		/// </summary>
		internal static string GetValue(bool restrict) =>
			restrict ? "choiceonly" : "";
	}
}
