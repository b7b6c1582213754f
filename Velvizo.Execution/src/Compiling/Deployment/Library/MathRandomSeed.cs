using System;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    sealed class MathRandomSeed : ICompiledStatement
    {
        public ICompiledExpression Seed { get; set; }

        /// <summary>
        /// Reseeds the context's generator, so the draws of MathRandom that follow repeat for the
        /// same seed.
        /// </summary>
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            context.SeedRandom((int)await Seed.Execute(context));
            return StatementExecutionResult.None;
        }
    }
}
