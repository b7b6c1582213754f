/*
 * Binds a by-reference parameter to a variable identified by VariableId and Local. Before a call,
 * the variable's scalar value and array are copied into one exchange-record slot. After the call,
 * both are copied back from that slot.
 */
using Velvizo.Execution.Running;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledParameterRef : ICompiledParameter
    {
        public ParameterSense Sense
        {
            get
            {
                return ParameterSense.ParameterRef;
            }
        }
        public int VariableId { get; }
        public bool Local { get; }

        public CompiledParameterRef(int variableId, bool local)
        {
            VariableId = variableId;
            Local = local;
        }
        public Task PopulateExchangeRecord(IExecutionContext context, ExchangeRecord record, int position)
        {
            // The value and the array share the same position, so one slot carries the whole
            // variable state to the callee.
            record.SetParameterValue(position, context.GetVariableValue(VariableId, Local));
            record.SetArray(position, context.GetArray(VariableId, Local));
            return Task.FromResult(0);
        }

        public Task ReceiveBackExchangeRecord(IExecutionContext context, ExchangeRecord record, int position)
        {
            // This overwrites the variable with whatever the record holds at position now, so
            // changes the callee made to the slot become visible to the caller.
            context.SetVariableValue(VariableId, Local, record.GetParameterValue(position));
            context.SetArray(VariableId, Local, record.GetArray(position));
            return Task.FromResult(0);
        }
    }
}
