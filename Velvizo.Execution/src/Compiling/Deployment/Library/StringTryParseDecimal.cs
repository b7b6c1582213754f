/*
 * Evaluates a text expression, tries to read it as a decimal, writes the outcome through the
 * Parsed setter and returns true or false as a Cell. Execute evaluates Value first. When
 * OptionalCultureName is null it parses with the current culture; otherwise it evaluates the
 * culture name and parses with that culture. Both paths write to Parsed, so a failed parse
 * overwrites the target with a default Cell instead of leaving an earlier number there.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    sealed class StringTryParseDecimal : ICompiledExpression
    {
        public ICompiledExpression Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ICompiledSetter Parsed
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
            // Value runs before the culture name expression, so any side effects of the two happen
            // in that order.
            var text = (string)await Value.Execute( context );

            if (OptionalCultureName == null)
                return await ExecuteDefaultCulture( context, text );
            else
                return await ExecuteSpecificCulture( context, text );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task<Cell> ExecuteDefaultCulture( IExecutionContext context, string text )
        {
            // This uses the current culture and NumberStyles.Number, so "1e3" or a currency symbol
            // fails here, while the specific-culture path accepts them through NumberStyles.Any.
            if (decimal.TryParse( text, out var parsed ))
            {
                await Parsed.SetValue( context, parsed );

                return true;
            }
            else
            {
                await Parsed.SetValue( context, new Cell() );

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task<Cell> ExecuteSpecificCulture( IExecutionContext context, string text )
        {
            var culture = (string)await OptionalCultureName.Execute( context );

            // A neutral name is widened to a specific culture, so "de" gives de-DE. An unknown
            // name throws instead of making TryParse return false.
            var nfi = System.Globalization.CultureInfo.CreateSpecificCulture( culture );

            if (decimal.TryParse( text, System.Globalization.NumberStyles.Any, nfi, out var parsed ))
            {
                await Parsed.SetValue( context, parsed );

                return true;
            }
            else
            {
                await Parsed.SetValue( context, new Cell() );

                return false;
            }
        }
    }
}
