/*
 * Sets an HTML attribute on a document element by building a delta and applying it through the
 * context's document controller. Flag attributes are added or removed depending on the value's
 * truth. Every other attribute is edited to carry the value.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Server.Delta;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{
  [Serializable]
  internal sealed class CompiledElementPropertySet : ICompiledSetter
  {
    #region Properties

    public string ElementId { get; set; }
    public string AttributeName { get; set; }
    public bool FlagAttribute { get; set; }

    #endregion

    #region Construction

    public CompiledElementPropertySet(string elementId, string attributeName)
    {
      ElementId = elementId;
      // The incoming name is mapped to its HTML attribute name first. The flag check on the next
      // line uses that mapped name, so the order of these two assignments matters.
      AttributeName = CompiledElementProperty.GetHtmlAttribute(attributeName);
      FlagAttribute = HtmlReference.IsFlagAttribute(AttributeName);
    }

    #endregion

    #region Interface methods

    public Task SetValue(Execution.Running.IExecutionContext context, Cell value)
    {
      var target = new ElementTarget(ElementId);
      IDelta delta = BuildDelta(target, value);
      context.GetDocumentController().Apply(delta);
      return Task.FromResult(0);
    }

    private IDelta BuildDelta(IDeltaTarget target, Cell calculated)
    {
      Cell value = Cell.NonNull(calculated);
      if (!FlagAttribute)
      {
        return new DeltaEditAttribute { Target = target, Attribute = AttributeName, Value = value };
      }
      else if ((bool)value)
      {
        return new DeltaAddAttribute { Target = target, Attribute = AttributeName };
      }
      else
      {
        return new DeltaRemoveAttribute { Target = target, Attribute = AttributeName };
      }
    }

    #endregion

  }

}
