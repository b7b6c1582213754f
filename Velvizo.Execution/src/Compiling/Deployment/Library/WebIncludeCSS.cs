/*
 * Adds a stylesheet include to the current document as a statement. It checks that a document
 * exists, evaluates the address, then applies a DeltaIncludeCSS aimed at the body while the
 * document controller's current child is set to 0. Afterwards it restores the saved child, and the
 * statement itself yields no value.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    internal sealed class WebIncludeCSS : ICompiledStatement
    {
        private ICompiledExpression address;
        private ICompiledExpression optionalModifier;

        public ICompiledExpression Address
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return address;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set 
            {
                address = value;
            }
        }

        public ICompiledExpression OptionalModifier
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return optionalModifier;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set 
            {
                optionalModifier = value;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public async Task<StatementExecutionResult> Execute( IExecutionContext context )
        {
            // Runs before any expression is evaluated, so a missing document stops the statement
            // before the address is computed.
            context.VerifyHasDocument( EncryptedStrings.Get( 26550 ) );

            var address = await Address.Execute( context );

            var documentController = context.GetDocumentController();
            // Saved so the controller's current child is the same after this statement as it was
            // before.
            var currentChild = documentController.CurrentChild;

            documentController.SetCurrentChild( 0 );

            var deltaIncludeCss = new DeltaIncludeCSS
            {
                Target = new BodyTarget(),
                Address = ( string )address
            };

            // A missing modifier yields an empty Option rather than null; a present one is
            // evaluated after the switch to child 0.
            deltaIncludeCss.Option 
                = optionalModifier == null 
                    ? "" 
                    : ( string )await optionalModifier.Execute( context );

            var delta = deltaIncludeCss;

            documentController.Apply( delta );

            documentController.SetCurrentChild( currentChild );

            return StatementExecutionResult.None;
        }

    }
}
