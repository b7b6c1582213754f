/*
 * Returns the next double from the context's random source as a Cell, in an already completed task
 * because nothing is awaited.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathRandom : ICompiledExpression
    {
        public Task<Cell> Execute(IExecutionContext context) => Task.FromResult((Cell)context.GetRandom().NextDouble());
    }
}
