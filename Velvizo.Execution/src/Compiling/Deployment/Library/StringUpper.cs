/*
 * Upper-cases the result of a text expression. It uses the current culture when
 * OptionalCultureName is null, and otherwise the culture named by that expression. Null or empty
 * text returns an empty string before the culture name is evaluated, so in that case the name
 * expression never runs.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    sealed class StringUpper : ICompiledExpression
    {
        public ICompiledExpression Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ICompiledExpression OptionalCultureName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute( IExecutionContext context )
        {
            var obj = await Text.Execute( context );

            if (string.IsNullOrEmpty( (string)obj ))
                return (Cell)"";

            if (OptionalCultureName == null)
                return ((string)obj).ToUpper();

            var cname = (string)await OptionalCultureName.Execute( context );

            // Casing follows the chosen culture: with "tr-TR" the letter "i" becomes a dotted
            // capital İ, where invariant casing gives "I".
            var nfi = System.Globalization.CultureInfo.CreateSpecificCulture( cname );

            return ((string)obj).ToUpper( nfi );
        }
    }
}
