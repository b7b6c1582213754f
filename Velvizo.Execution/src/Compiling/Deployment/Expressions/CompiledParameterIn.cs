/*
 * Passes a caller's expression to a call as an input-only parameter. The wrapped expression is
 * evaluated when the exchange record is filled, and nothing is copied back into the caller after
 * the call.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Running;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledParameterIn: ICompiledParameter
    {
        private ICompiledExpression SourceParameter { get; set; }

        public ICompiledExpression Expression
        {
            get
            {
                return SourceParameter;
            }
            set
            {
                SourceParameter = value;
            }
        }

        public ParameterSense Sense
        {
            get
            {
                return ParameterSense.ParameterIn;
            }
        }

        /// <summary>
        /// Executes the expression again on every call, so each call repeats its evaluation and any
        /// side effects.
        /// </summary>
        public async Task<Cell> GetValue(IExecutionContext context)
        {
            return await this.SourceParameter.Execute(context);
        }

        public async Task PopulateExchangeRecord(IExecutionContext context, ExchangeRecord record, int position)
        {
            // The evaluated value is stored at the given position, and no array is set for this
            // slot.
            record.SetParameterValue(position, await GetValue(context));
        }

        /// <summary>
        /// Input parameters return nothing, so this finishes at once and leaves both the context
        /// and the record unchanged.
        /// </summary>
        public Task ReceiveBackExchangeRecord(IExecutionContext context, ExchangeRecord record, int position)
        {
            return Task.FromResult(0);
        }

    }
}
