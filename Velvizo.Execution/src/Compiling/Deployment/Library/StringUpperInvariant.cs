/*
 * Upper-cases the result of a text expression with invariant casing rules, so the output does not
 * depend on the current culture. For example, "istanbul" becomes "ISTANBUL" even under Turkish
 * settings.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    sealed class StringUpperInvariant : ICompiledExpression
    {
        public ICompiledExpression Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute( IExecutionContext context )
        {
            return ((string)await Text.Execute( context )).ToUpperInvariant();
        }
    }
}
