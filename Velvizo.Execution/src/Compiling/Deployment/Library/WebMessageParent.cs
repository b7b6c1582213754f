/*
 * A statement that checks the context has a document, then runs a WebMessageRunner built from the
 * context, the stored variable id and the local flag. It awaits the runner before returning
 * StatementExecutionResult.None.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    internal sealed class WebMessageParent : ICompiledStatement
    {
        /// <summary>
        /// Handed unchanged to WebMessageRunner together with local; neither field is read anywhere
        /// else here.
        /// </summary>
        private int variableId;
        private bool local;

        public int VariableId
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return variableId;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set 
            {
                variableId = value;
            }  
        }

        public bool Local
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return local;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set 
            {
                local = value;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public async Task<StatementExecutionResult> Execute( IExecutionContext context )
        {
            context.VerifyHasDocument( EncryptedStrings.Get( 26596 ) );

            // Awaited so the statement finishes only after the runner's Run task completes, and
            // any exception from that task surfaces here.
            await new WebMessageRunner( context, variableId, local ).Run();

            return StatementExecutionResult.None;
        }
    }
}
