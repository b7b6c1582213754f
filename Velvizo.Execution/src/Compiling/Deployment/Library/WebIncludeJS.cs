/*
 * Adds a script include to the current document as a statement. It checks for a document, switches
 * the controller's current child to 0, and applies a DeltaIncludeJS aimed at the body. It then
 * restores the saved child.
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
    internal sealed class WebIncludeJS : ICompiledStatement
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
            context.VerifyHasDocument( EncryptedStrings.Get( 26574 ) );

            var documentController = context.GetDocumentController();
            // Kept so the current child after the statement matches the one before it.
            var currentChild = documentController.CurrentChild;

            documentController.SetCurrentChild( 0 );

            var deltaIncludeJS = new DeltaIncludeJS
            {
                Target = new BodyTarget()
            };

            // The address is evaluated after the switch to child 0, so an address expression that
            // reads the current child sees 0 here.
            deltaIncludeJS.Address = ( string )await Address.Execute( context );

            // No modifier gives an empty Option; otherwise the modifier's result is cast to
            // string.
            deltaIncludeJS.Option 
                = optionalModifier == null 
                    ? "" 
                    : ( string )await optionalModifier.Execute( context );

            // Applied before the restore, so the delta is handled with child 0 current.
            documentController.Apply( deltaIncludeJS );

            documentController.SetCurrentChild( currentChild );

            return StatementExecutionResult.None;
        }

    }
}
