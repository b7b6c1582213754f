/*
 * Raises the Base result to the power of the Exponent result as doubles with Math.Pow and returns
 * a Cell, so base 2 and exponent 3 give 8.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathPower : ICompiledExpression
    {
        ICompiledExpression baseValue;
        ICompiledExpression exponent;

        public ICompiledExpression Base { get => baseValue; set => baseValue = value; }

        public ICompiledExpression Exponent { get => exponent; set => exponent = value; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            // Base is awaited fully before Exponent starts, so the two expressions' effects on the
            // context happen in that order.
            double a = (double)await Base.Execute(context);
            double b = (double)await Exponent.Execute(context);

            return Math.Pow(a, b);
        }
    }
}
