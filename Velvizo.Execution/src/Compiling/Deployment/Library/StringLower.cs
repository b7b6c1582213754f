using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    /// <summary>
    /// Script function that returns the text in lower case, using the current culture or a named
    /// one.
    /// </summary>
    [Serializable]
    sealed class StringLower : ICompiledExpression
    {
        public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public ICompiledExpression OptionalCultureName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute( IExecutionContext context )
        {
            var obj = await Text.Execute( context );

            // As in StringUpper, null and empty text give an empty string before the culture name
            // is evaluated.
            if (string.IsNullOrEmpty( (string)obj ))
                return (Cell)"";

            if (OptionalCultureName == null)
                return ((string)obj).ToLower();

            var cname = (string)await OptionalCultureName.Execute( context );
            var nfi = System.Globalization.CultureInfo.CreateSpecificCulture( cname );

            return ((string)obj).ToLower( nfi );
        }
    }
}
