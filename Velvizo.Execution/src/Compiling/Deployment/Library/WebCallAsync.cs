/*
 * Starts a web request in the background and returns at once without waiting for it. The
 * background task posts the request, then holds the context's mutex while it copies the response
 * into a new tree array, builds a two-slot exchange record and runs the handler function with it.
 * Handler failures are reported to the context instead of being thrown, and the mutex is released
 * in every case.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using System;
    using System.Threading.Tasks;
    using Running;
    using Statements;
    using Common;
    using Interop;
    using Expressions;


    [Serializable]
    internal sealed class WebCallAsync : ICompiledStatement
    {
        public VariableReference Request {get; set;}

        public CallAddress Handler {get; set;}

        public Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var request = Request.GetArray(context);
            var parameters = WebCall.CreateWebCallParameters(request);
            var caller = new WebCaller(parameters);

            // This runs on the calling thread before Task.Run, so it completes before the
            // background task can reach AcquireMutex.
            context.EnsureMutex();

            var run = Task.Run(async () => {

                await RunInBackground(new PromiseBaggage {
                    Caller = caller, 
                    Context = context,
                    Request = request
                });
            });

            // The task is handed to the context, and the statement returns None at once, so the
            // script does not wait for the response.
            context.RegisterTask(run);

            return Task.FromResult<StatementExecutionResult>(StatementExecutionResult.None);
        }


        private async Task RunInBackground(PromiseBaggage bag)
        {
            // Blocking on Result happens before the mutex is taken, so the wait for the response
            // does not hold it; this call is outside the try block.
            var result = bag.Caller.Post().Result;

            bag.Context.AcquireMutex();

            try
            {
                try
                {
                    await RunHandler(bag, result);
                }
                catch (Exception exx)
                {
                    // Failures are passed to the context rather than rethrown, so the registered
                    // task itself completes normally.
                    bag.Context.ReportBackgroundError(exx);
                }
            }
            finally
            {
                // The finally releases the mutex even if ReportBackgroundError throws.
                bag.Context.ReleaseMutex();
            }
        }


        private async Task RunHandler(PromiseBaggage bag, WebCaller.Result result)
        {
            var tree = new TreeArray();

            WebCall.CopyResults(tree, result);

            var record = CreateExchangeRecord(bag, tree);

            await RunHandler(bag, record);
        }


        private static ExchangeRecord CreateExchangeRecord(PromiseBaggage bag, TreeArray tree)
        {
            // Slot 0 holds the original request array and its root value, and slot 1 holds the
            // response tree, so the handler receives them in that order.
            var record = new ExchangeRecord(2);

            record.SetParameterValue(0,  bag.Request.RootValue);
            record.SetArray(0, bag.Request);

            record.SetParameterValue(1,  tree.RootValue);
            record.SetArray(1, tree);

            return record;
        }


        private async Task RunHandler(PromiseBaggage bag, ExchangeRecord record)
        {
            // The handler address is resolved against this run's context before its Function is
            // read.
            Handler.Resolve(bag.Context);

            await Handler.Function.Run(bag.Context, record);
        }

        
        private sealed class PromiseBaggage
        {
            public IExecutionContext Context {get; set;}

            public Extensibility.Interfaces.ITreeArray Request {get; set;}

            public WebCaller Caller {get; set;}
        }
    }
}
