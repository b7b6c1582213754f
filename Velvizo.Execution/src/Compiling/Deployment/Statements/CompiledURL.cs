/*
 * Evaluates the compiled URL expression against the execution context and stores the result as the
 * context's redirect address, then ends with a Return result rather than None. Before evaluating,
 * it requires the context to hold a document for the URL label.
 */
namespace Velvizo.Execution.Compiling.Deployment.Statements
{
    using Velvizo.Execution.Compiling.Deployment.Expressions;
    using Velvizo.Execution.Running;
    using Velvizo.Extensibility.Operation;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    [Serializable]
    internal sealed class CompiledURL : ICompiledStatement
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledURL()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            context.VerifyHasDocument(Labels.URL);

            // This is the same context object under another name, so setting the redirect address
            // below changes the caller's context.
            IExecutionContext contextWithUrl = context;
            var url = await URL.Execute(context);
            contextWithUrl.RedirectAddress = (string)url;
            return StatementExecutionResult.Return;
        }

        public ICompiledExpression URL { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    }
}
