/*
 * Binds an output-only parameter to a variable chosen by VariableId and the Local flag. Nothing
 * goes into the exchange record before the call. Afterwards, the slot's value and array are
 * written into that variable.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Running;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledParameterOut : ICompiledParameter
    {
        public CompiledParameterOut(int variableId, bool local)
        {
            VariableId = variableId;
            Local = local;
        }

        public int VariableId { get; }
        public bool Local { get; }

        public ParameterSense Sense
        {
            get
            {
                return ParameterSense.ParameterOut;
            }
        }
        /// <summary>
        /// Leaves the slot at position untouched, so the callee gets no starting value from the
        /// variable.
        /// </summary>
        public Task PopulateExchangeRecord(IExecutionContext context, ExchangeRecord record, int position)
        {
            return Task.FromResult(0);
        }

        public Task ReceiveBackExchangeRecord(IExecutionContext context, ExchangeRecord record, int position)
        {
            // Both the scalar value and the array are taken from the same position and replace the
            // variable's current contents.
            context.SetVariableValue(VariableId, Local, record.GetParameterValue(position));
            context.SetArray(VariableId, Local, record.GetArray(position));
            return Task.FromResult(0);
        }
    }
}
