/*
 * Compiled statement that, when run, evaluates an attribute name and a value in the execution
 * context, puts them with a target for the fixed element id into an attribute-edit delta, and
 * applies that delta through the document controller.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Methods {
  [Serializable]
  internal sealed class SetAttribute : ICompiledStatement {
    public string ElementId { get; set; }
    public ICompiledExpression Attribute { get; set; }
    public ICompiledExpression Value { get; set; }

    public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
      var target = new ElementTarget(ElementId);
      // The attribute expression runs before the value expression and must yield a string, or the
      // cast throws.
      var attribute = (string) await Attribute.Execute(context);
      var value = await Value.Execute(context);
      var delta = new DeltaEditAttribute {
        Target = target, Attribute = attribute, Value = value
      };
      context.GetDocumentController().Apply(delta);
      return StatementExecutionResult.None;
    }
  }
}
