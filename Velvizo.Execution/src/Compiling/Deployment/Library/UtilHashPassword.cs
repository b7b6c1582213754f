/*
 * Compiled expression that evaluates its single password operand, converts the result to a string,
 * and returns as a cell whatever Crypt.HashPassword produces for it.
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
    internal sealed class UtilHashPassword : ICompiledExpression
    {
        public ICompiledExpression Password { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
         {
             var s = (string)await Password.Execute(context);
             return (Cell)Crypt.HashPassword(s);
        }
    }
}
