/*
 * Evaluates a logical or of two compiled expressions and stops early: the right side runs only
 * when the left side's result tests false.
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
    internal sealed class CompiledOr : ICompiledExpression
    {
        public ICompiledExpression   LeftSide     { get; set; }
        public ICompiledExpression   RightSide    { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // Each Cell result is used directly as an if condition. A left result that tests true
            // returns true at once, so RightSide's evaluation and any side effects it has are
            // skipped.
            if (await LeftSide.Execute(context))
                return true;
            if (await RightSide.Execute(context))
                return true;
            return false;
        }
    }
}
