/*
 * Compiled statement that parses a JSON string into a variable's tree array and then stores that
 * tree's root value back into the same variable.
 */
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using Expressions;
    using Velvizo.Extensibility.Interfaces;
    using Statements;

    [Serializable]
    internal sealed class UtilJsonToArray : ICompiledStatement
    {
        public ICompiledExpression Text { get; set; }

        public bool Local { get; set; }

        public int VariableId { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            string s = (string)await Text.Execute(context);
            ITreeArray a = context.GetPrepareArray(VariableId, Local);
            new JsonToTreeReader(s, a).Read();
            // This must follow Read so that the variable receives the filled root; VariableId and
            // Local select the same variable in both context calls.
            context.SetVariableValue(VariableId, Local, a.RootValue);
            return StatementExecutionResult.None;
        }
    }
}
