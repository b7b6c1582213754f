/*
 * Appends an option to a combo element. Execute builds an insert-child delta holding a new option
 * node, fills the node's value attribute and text from two expressions, and applies the delta only
 * once the node is complete.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
  [Serializable]
  internal sealed class ComboAddItem : ICompiledMethod
  {
    public string ElementId { get; set; }

    public ICompiledExpression Value { get; set; }

    public ICompiledExpression Description { get; set; }

    public async Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      DocumentController documentController = context.GetDocumentController();
      DeltaInsertChild delta = new DeltaInsertChild()
      {
        Target = new ElementTarget(ElementId),
        Node = new VirtualElement("", documentController.Document, "option"),
        Position = -1
      };
      VirtualElement option = delta.Node;
      // Value is evaluated and passed through Cell.ToStoredString before Description is evaluated.
      // If either expression throws, the delta is never applied.
      option.EditAttribute("value", Cell.ToStoredString(await Value.Execute(context)));
      option = delta.Node;
      VirtualText virtualText = new VirtualText();
      // The description is HTML-encoded first and then passed to Cell.ToLocaleString before it
      // becomes the text node's InnerHTML.
      virtualText.InnerHTML = Cell.ToLocaleString(HttpUtility.HtmlEncode(await Description.Execute(context)));
      option.AddNode(virtualText);
      documentController.Apply(delta);
      return StatementExecutionResult.None;
    }
  }
}
