/*
 * Requires a document and turns the controller's current child number into a path prefix.
 */
namespace Velvizo.Execution.Compiling.Deployment.Library
{
    using System;
    using System.Threading.Tasks;
    using Extensibility.Operation;
    using Running;
    using Expressions;


    [Serializable]
    internal sealed class WebCurrentPrefix : ICompiledExpression
    {
        public Task<Cell> Execute(IExecutionContext context)
        {
            context.VerifyHasDocument("website API");

            return Task.FromResult(ConvertPrefix(context.GetDocumentController().CurrentChild));
        }


        internal static Cell ConvertPrefix(int prefix)
        {
            // Child 0 gives an empty prefix and child 7 gives "/7/". The invariant culture keeps
            // the digits unaffected by the current culture.
            if (prefix == 0)
            {
                return "";
            }

            return "/" + prefix.ToString(System.Globalization.CultureInfo.InvariantCulture)  + "/";
        }
    }
}
