/*
 * A statement that evaluates Data to text, rebuilds a TreeArray from it with ObjectSerializer and
 * stores the result in the variable chosen by VariableId and Local. Null or empty text yields a
 * new empty TreeArray and is not parsed at all.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;
using System.Xml;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
  [Serializable]
  internal sealed class UtilDeserialize : ICompiledStatement
  {
    public ICompiledExpression Data { get; set; }
    public int VariableId { get; set; }
    public bool Local { get; set; }

    public async Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      string data = (string)await Data.Execute(context);

      TreeArray tree = DeserializeTree(data);

      // The root value and the full tree are both stored under the same variable id and scope.
      context.SetVariableValue(VariableId, Local, tree.RootValue);
      context.SetArray(VariableId, Local, tree);

      return StatementExecutionResult.None;
    }

    internal static TreeArray DeserializeTree(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return new TreeArray(); // this ensure that an empty variable works as expected even in custom deserializations
      }

      return DeserializeCustomError(text);
    }

    internal static TreeArray DeserializeCustomError(string text)
    {
      try
      {
        return ObjectSerializer.Deserialize<TreeArray>(text);
      }
      catch (XmlException ex)
      {
        // Only XmlException is translated, and other exceptions pass through unchanged. The new
        // message is the header line, then a blank line, then the parser's own message.
        throw new System.Runtime.Serialization.SerializationException(string.Join(Environment.NewLine, "The source text is not a valid E2 XML document.", "", ex.Message));
      }
    }
  }
}
