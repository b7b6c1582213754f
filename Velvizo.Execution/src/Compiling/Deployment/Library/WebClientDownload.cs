/*
 * Checks that a document is present, then builds a client-download delta aimed at the body. It
 * sets the delta's address from the evaluated expression and applies the delta through the
 * document controller. The statement produces no result of its own.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using System;
    using System.Threading.Tasks;
    using Common;
    using Extensibility.Operation;
    using Execution;
    using Statements;
    using Expressions;
    using Running;


    [Serializable]
    internal sealed class WebClientDownload : ICompiledStatement
    {
        public ICompiledExpression Address {get; set;}

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            context.VerifyHasDocument("webclient API");

            var controller = context.GetDocumentController();
            var delta =
                new Server.Delta.DeltaClientDownload() {
                    Target = new Server.Delta.BodyTarget()
                };

            delta.Address = (string)await Address.Execute(context);

            controller.Apply(delta);

            return StatementExecutionResult.None;
        }
    }
}
