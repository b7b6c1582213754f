/*
 * Parses the evaluated source as a URL query string using HttpUtility.ParseQueryString. Each key
 * is added with its value as a child of the array variable chosen by VariableId and VariableLocal.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using System;
    using System.Threading.Tasks;
    using Common;
    using Extensibility.Interfaces;
    using Extensibility.Operation;
    using Statements;
    using Expressions;
    using Running;


    [Serializable]
    internal sealed class WebDecodeUri: ICompiledStatement
    {
        public ICompiledExpression Source {get; set;}

        public Boolean VariableLocal {get; set;}

        public Int32 VariableId {get; set;}

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var uri = await Source.Execute(context);
            var qin = System.Web.HttpUtility.ParseQueryString((String)Cell.NonNull(uri));
            var qout = context.GetPrepareArray(VariableId, VariableLocal);

            foreach (var k in qin.AllKeys)
            {
                // For a repeated key the collection joins the values with commas, so "a=1&a=2"
                // adds a single child "a" with the value "1,2".
                var v = qin[k];

                qout.AddChildWithValue(k, v);
            }

            return StatementExecutionResult.None;
        }
    }
}
