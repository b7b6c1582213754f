/*
 * Evaluates the Value expression as a double and returns its base-10 logarithm as a Cell, so 1000
 * gives 3; zero gives negative infinity and negatives give NaN.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathLog10 : ICompiledExpression
    {
        ICompiledExpression value;

        public ICompiledExpression Value { get => value; set => this.value = value; }

        public async Task<Cell> Execute(IExecutionContext context) => Math.Log10((double)await Value.Execute(context));
    }
}
