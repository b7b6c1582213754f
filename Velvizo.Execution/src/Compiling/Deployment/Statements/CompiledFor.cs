/*
 * Runs a compiled C-style for loop. The initializer runs once, then the condition is checked
 * before each pass, the block runs, and the advance statement runs after each pass that neither
 * returned nor broke. A Return from the block goes straight out, while a Break ends only this loop
 * and reports None.
 */
using System;
using System.Threading.Tasks;

using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;

using Velvizo.Execution;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    [Serializable] internal sealed class CompiledFor : ICompiledStatement
    {

        public ICompiledStatement InitializeStatement { get; set; }

        public ICompiledExpression ContinueCondition { get; set; }

        public ICompiledStatement AdvanceStatement { get; set; }

        public CompiledBlock Block { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {

            await InitializeStatement.Execute(context);

            // The unboxing cast needs the condition to yield a boolean, or it throws.
            while ((bool)await ContinueCondition.Execute(context))
            {
                switch (await Block.Execute(context))
                {
                    case StatementExecutionResult.Return:
                        return StatementExecutionResult.Return;

                    case StatementExecutionResult.Break:
                        // Break is absorbed here, so outer loops keep running.
                        return StatementExecutionResult.None;

                }

                await AdvanceStatement.Execute(context);

            }

            return StatementExecutionResult.None;

        }

    }

}
