/*
 * Runs a loop body once per entry of an array that a descriptor resolves at run time. Before each
 * pass it writes the entry's key, not its value, into the loop variable chosen by id and local
 * flag. Return from the body goes straight out, and Break stops the iteration and reports None.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Execution;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Interfaces;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable] internal sealed class CompiledForeachArray : ICompiledStatement
    {

        public int VariableSubscriptId { get; set; }

        public bool VariableSubscriptLocal { get; set; }

        public CompiledArrayDescriptor Descriptor { get; set; }

        public CompiledBlock Body { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {

            // A null or non-array node skips the body entirely and is not an error.
            if (await Descriptor.GetNode(context) is ITreeArray node)
                return await ExecuteForeach(context, node);

            return StatementExecutionResult.None;

        }

        async Task<StatementExecutionResult> ExecuteForeach(IExecutionContext context, ITreeArray node)
        {

            // A break inside the switch only leaves the switch, so this flag carries it out to the
            // foreach.
            bool isBreak = false;

            foreach (var element in node)
            {
                // After the loop, the variable keeps the last key visited.
                context.SetVariableValue(VariableSubscriptId, VariableSubscriptLocal, element.Key);

                switch (await Body.Execute(context))
                {
                    case StatementExecutionResult.Return:
                        return StatementExecutionResult.Return;

                    case StatementExecutionResult.Break:
                        isBreak = true;
                        break;

                }

                if (isBreak)
                    break;

            }

            return StatementExecutionResult.None;

        }

    }

}
