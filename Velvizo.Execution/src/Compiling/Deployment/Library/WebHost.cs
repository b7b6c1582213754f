/*
 * Returns the host of the current request's URL as a Cell, wrapped in an already-completed task
 * because nothing here needs awaiting.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    internal sealed class WebHost : ICompiledExpression
    {
     
        [MethodImpl( MethodImplOptions.NoInlining )]
        public Task<Cell> Execute( IExecutionContext context )
        {
            return Task.FromResult( ( Cell )context.GetRequest().Url.Host );
        }
  
    }
}
