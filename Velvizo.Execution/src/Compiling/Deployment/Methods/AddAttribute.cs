/*
 * Compiled statement that evaluates the attribute expression and applies one add-attribute delta
 * to the element named by ElementId, through the document controller from the execution context.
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
	internal sealed class AddAttribute : ICompiledMethod, ICompiledStatement
	{
		public string ElementId {
			get;
			set;
		}

		public ICompiledExpression Attribute {
			get;
			set;
		}

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			// The expression is awaited and cast to string while the delta is built, so if it
			// throws, Apply is never reached.
			var deltaAddAttribute = new DeltaAddAttribute {
				Target = new ElementTarget(ElementId),
				Attribute = (string) (await Attribute.Execute(context))
			};

			context.GetDocumentController().Apply(deltaAddAttribute);

			return StatementExecutionResult.None;
		}
	}
}
