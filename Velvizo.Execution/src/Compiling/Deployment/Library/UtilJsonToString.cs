/*
 * Compiled expression that turns a variable's tree array into JSON text by printing the tree into
 * a StringBuilder, and fails with a numbered runtime error when the context holds no array for
 * that variable.
 */
using Velvizo.Execution.Running;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using Expressions;
    using Velvizo.Extensibility.Interfaces;
    using Velvizo.Extensibility.Operation;

    [Serializable]
    internal sealed class UtilJsonToString : ICompiledExpression
    {
        public bool Local { get; set; }

        public int VariableId { get; set; }

        public Task<Cell> Execute(IExecutionContext context)
        {
            var v = context.GetArray(VariableId, Local);

            // Execute is not async, so the missing-array error is thrown directly from the call
            // rather than stored in the returned task; the generic throw helper lets it stand in
            // the conditional as a Cell.
            return Task.FromResult(v is null ? Exception<Cell>(12010) : GetTreeJson(v));
        }

        /// <summary>
        /// Throws the runtime error whose hidden text has the given number.
        /// </summary>
        private static T Exception<T>(int id) => throw new InvalidOperationException(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(id));

        private static Cell GetTreeJson(ITreeArray tree)
        {
            var builder = new StringBuilder();

            var printer = new TreeToJsonPrinter(tree, builder, 0);

            printer.Print();

            return builder.ToString();
        }
    }
}
