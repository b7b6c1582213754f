using Velvizo.Execution.Running;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using Expressions;
    using Statements;

    /// <summary>
    /// The inverse of UtilLoadFile: writes the contents as bytes, replacing any file at the path.
    /// </summary>
    [Serializable]
    internal sealed class UtilSaveFile : ICompiledStatement
    {
        public ICompiledExpression Path { get; set; }

        public ICompiledExpression Contents { get; set; }

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var path = (string)await Path.Execute(context);
            // A text value is written as its UTF-8 bytes.
            var contents = (byte[])await Contents.Execute(context);

            using (var target = File.Open(path, FileMode.Create, FileAccess.Write))
            {
                await target.WriteAsync(contents, 0, contents.Length);
            }

            return StatementExecutionResult.None;
        }
    }
}
