/*
 * Compiled expression that evaluates its path operand and returns the named file's contents as a
 * byte-array cell.
 */
using Velvizo.Execution.Running;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using Expressions;
    using Velvizo.Extensibility.Operation;

    [Serializable]
    internal sealed class UtilLoadFile : ICompiledExpression
    {
        public ICompiledExpression Path { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            var path = (string)await Path.Execute(context);

            byte[] buffer;

            // FileMode.Open throws if the file does not exist, and the using block closes the
            // stream before the buffer is returned.
            using (var source = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                // The buffer is sized from the stream's length at the moment the file is opened.
                buffer = new byte[source.Length];

                await source.ReadAsync(buffer, 0, (int)source.Length);
            }

            return (Cell)buffer;
        }
    }
}
