/*
 * Implements unary plus over a single compiled operand.
 */
using System;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling;
using System.Threading.Tasks;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Expressions
{
    [Serializable]
    internal sealed class CompiledPositive : ICompiledExpression
    {
        public ICompiledExpression Operand { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // The operand's result goes through Cell.NonNull and then has zero added, so the
            // result comes from Cell's addition operator.
            return Cell.NonNull(await Operand.Execute(context)) + 0;
        }
    }
}
