/*
 * Evaluates the Value expression as a double and returns its natural logarithm as a Cell; by
 * Math.Log, zero gives negative infinity and a negative input gives NaN.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathLog : ICompiledExpression
    {
        ICompiledExpression value;

        public ICompiledExpression Value { get => value; set => this.value = value; }

        public async Task<Cell> Execute(IExecutionContext context) => Math.Log((double)await Value.Execute(context));
    }
}
