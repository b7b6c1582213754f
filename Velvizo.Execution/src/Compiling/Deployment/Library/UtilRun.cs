/*
 * Evaluates FileName and the optional arguments, starts the program through Process.Start, and,
 * when Wait is set, awaits the program's exit before returning.
 */
using Velvizo.Execution.Running;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using Expressions;
    using Statements;

    /// <summary>
    /// Starts a program with optional arguments; with Wait set, the statement ends when the
    /// program exits.
    /// </summary>
    [Serializable]
    internal sealed class UtilRun : ICompiledStatement
    {
        public ICompiledExpression FileName { get; set; }

        public ICompiledExpression OptionalArguments { get; set; }

        public bool Wait { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var fileName = (string)await FileName.Execute(context);
            var arguments = OptionalArguments == null ? "" : (string)await OptionalArguments.Execute(context);
            using (var process = Process.Start(fileName, arguments))
            {
                // Process.Start can return null when no new process is started, and then there is
                // nothing to wait on; WaitForExit blocks, so it runs inside Task.Run.
                if (Wait && process != null)
                    await Task.Run(() => process.WaitForExit());
            }
            // The using disposes only the Process object, so with Wait false the started program
            // keeps running.
            return StatementExecutionResult.None;
        }
    }
}
