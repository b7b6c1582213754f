using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Blocks {
    /// <summary>
    /// Represents a block of code to execute.
    /// </summary>
    [Serializable]
    public sealed class CompiledBlock {
        /// <summary>
        /// Gets or sets the statements in the block.
        /// </summary>
        /// <value>A list of <see cref="ICompiledStatement"/>.</value>
        public List<ICompiledStatement> Statements { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompiledBlock" /> class.
        /// </summary>
        public CompiledBlock() {
            Statements = new List<ICompiledStatement>();
        }
        /// <summary>
        /// Executes the statements of the block.
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <returns>A <see cref="StatementExecutionResult"/>.</returns>
        public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
            // Statements run strictly in list order; the first result other than None stops the
            // block and goes back to the caller so the enclosing code can act on it.
            foreach (ICompiledStatement statement in Statements) {
                StatementExecutionResult c = await statement.Execute(context);
                if (c != StatementExecutionResult.None) {
                    return c;
                }
            }
            return StatementExecutionResult.None;
        }
    }
}
