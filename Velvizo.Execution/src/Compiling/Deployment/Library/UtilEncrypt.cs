/*
 * Compiled expression that evaluates its text and password operands, in that order, against the
 * same execution context, converts both results to strings, and returns the output of
 * Crypt.Encrypt for them as a cell.
 */
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using Expressions;
    using Velvizo.Execution.Persistence;
    using Velvizo.Extensibility.Operation;

    [Serializable]
    internal sealed class UtilEncrypt : ICompiledExpression
    {
        public ICompiledExpression Text { get; set; }

        public ICompiledExpression Password { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            var s = (string)await Text.Execute(context);
            var k = (string)await Password.Execute(context);
            return (Cell)Crypt.Encrypt(s, k);
        }
    }
}
