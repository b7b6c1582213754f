/*
 * Compiled expression that returns, as a cell, whether a file exists at the path its operand
 * evaluates to.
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
    internal sealed class UtilFileExists : ICompiledExpression
    {
        public ICompiledExpression Path { get; set; }

        public async Task<Cell> Execute(IExecutionContext context)
        {
            var s = (string)await Path.Execute(context);
            // File.Exists returns false rather than throwing for a null, empty or invalid path, so
            // the resulting nullable boolean always holds a value.
            return (Cell)(bool?)System.IO.File.Exists(s);
        }
    }
}
