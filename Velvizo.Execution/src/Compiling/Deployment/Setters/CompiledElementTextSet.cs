/*
 * Replaces the text content of a document element by applying an edit-text delta, aimed at the
 * stored element id, through the context's document controller.
 */
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{
  [Serializable]
  internal sealed class CompiledElementTextSet : ICompiledSetter
  {

    #region Properties

    public string ElementId { get; set; }

    #endregion

    #region Construction

    public CompiledElementTextSet(string elementId)
    {
      ElementId = elementId;
    }

    #endregion

    #region Interface methods

    public Task SetValue(IExecutionContext context, Cell value)
    {
      value = Cell.NonNull(value);
      var controller = context.GetDocumentController();
      var delta = new DeltaEditText
      {
        Target = new ElementTarget(ElementId),
        Text = GetTextValue(value)
      };
      controller.Apply(delta);
      // All work is done synchronously, so an already completed task is returned.
      return Task.FromResult(0);
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Turns a cell into the delta's text: a null cell becomes an empty string, and any other cell
    /// goes through its string conversion.
    /// </summary>
    internal static string GetTextValue(Cell value)
    {
      if (value == null)
      {
        return "";
      }
      else
      {
        return (string)value;
      }
    }

    #endregion

  }

}
