/*
 * Calls a function through a positional exchange record. The address is resolved against the
 * context, and each parameter writes into the record at its list index. The function then runs,
 * each parameter reads back from the same index, and the result is the context's return value.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledFunctionCall : ICompiledExpression
    {
        public CompiledFunctionCall()
        {
            Parameters = new List<ICompiledParameter>();
        }

        public List<ICompiledParameter> Parameters { get; private set; }

        public CallAddress Address { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // Resolution happens before Address.Function is read on the next lines.
            Address.Resolve(context);
            var record = PopulateExchangeRecord(context);
            await Address.Function.Run(context, record);
            ReceiveBackExchangeRecord(record, context);
            return context.GetReturnValue();
        }

        private ExchangeRecord PopulateExchangeRecord(IExecutionContext context)
        {
            // The record is sized to the parameter count. With no parameters it is empty and both
            // loops do nothing.
            var record = new ExchangeRecord(Parameters.Count);
            int position = 0;
            foreach (var cp in Parameters)
            {
                cp.PopulateExchangeRecord(context, record, position);
                position++;
            }
            return record;
        }

        private void ReceiveBackExchangeRecord(ExchangeRecord record, IExecutionContext context)
        {
            int position = 0;
            foreach (var cp in Parameters)
            {
                // Uses the same indexes as the populate pass, so the parameter list must keep its
                // order between the two passes.
                cp.ReceiveBackExchangeRecord(context, record, position);
                position++;
            }
        }
    }
}
