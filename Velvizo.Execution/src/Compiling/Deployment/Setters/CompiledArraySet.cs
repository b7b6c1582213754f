/*
 * Assigns a value to a variable or to one node of a tree-shaped array variable. With no subscripts
 * the whole variable is set. Otherwise each subscript is evaluated in order and used to walk down
 * the tree, creating any missing node, and the value is stored at the last node reached.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{

  [Serializable]
  internal sealed class CompiledArraySet : ICompiledSetter
  {
    public int VariableId { get; set; }
    public bool Local { get; set; }
    public List<Expressions.ICompiledExpression> Subscripts { get; private set; }

    public CompiledArraySet()
    {
      Subscripts = new List<Expressions.ICompiledExpression>();
    }

    public async Task SetValue(IExecutionContext context, Cell value)
    {
      value = Cell.NonNull(value);
      if (Subscripts.Count == 0)
      {
        context.SetVariableValue(VariableId, Local, value);
      }
      else
      {
        await SetArrayValue(context, value);
      }
    }

    /// <summary>
    /// For subscripts [1, "a"], this walks to child 1 and then to that node's child "a", adding
    /// either child if it is absent, so intermediate nodes are created on the first write.
    /// </summary>
    private async Task SetArrayValue(IExecutionContext context, Cell value)
    {
      ITreeArray array = GetArray(context);
      foreach (var subscript in Subscripts)
      {
        Cell index = await subscript.Execute(context);
        ITreeArray child;
        if (array.TryGetChild(index, out child))
        {
          array = (TreeArray)child;
        }
        else
        {
          array = (TreeArray)array.AddChild(index);
        }
      }
      array.RootValue = value;
    }

    private ITreeArray GetArray(IExecutionContext context)
    {
      return context.GetPrepareArray(VariableId, Local);
    }

  }

}
