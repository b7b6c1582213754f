/*
 * Evaluates the Value expression, converts its Cell to double and returns the largest whole number
 * not above it as a Cell, so 2.7 gives 2 and -2.5 gives -3.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathFloor : ICompiledExpression
    {
        ICompiledExpression value;

        public ICompiledExpression Value { get => value; set => this.value = value; }

        public async Task<Cell> Execute(IExecutionContext context) => Math.Floor((double)await Value.Execute(context));
    }
}
