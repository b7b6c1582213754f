/*
 * Compiled statement that evaluates a class-name expression and applies one add-class delta to the
 * element named by ElementId, using the document controller taken from the execution context.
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
	internal sealed class AddClass : ICompiledMethod, ICompiledStatement
	{
		public string ElementId {
			get;
			set;
		}

		public ICompiledExpression ClassName {
			get;
			set;
		}

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			DocumentController documentController = context.GetDocumentController();

			// The class name is awaited and cast to string before the delta exists, so an
			// expression that throws leaves the document unchanged.
			var deltaAddClass = new DeltaAddClass {
				Target = new ElementTarget(ElementId),
				ClassName = (string) (await ClassName.Execute(context))
			};

			documentController.Apply(deltaAddClass);

			return StatementExecutionResult.None;
		}
	}
}
