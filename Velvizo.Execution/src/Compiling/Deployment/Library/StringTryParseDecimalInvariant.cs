/*
 * Evaluates a text expression and parses it as a decimal with the invariant culture and
 * NumberStyles.Any, so the result does not depend on the current culture. The parsed number, or a
 * default Cell on failure, is written through Parsed, and true or false is returned as the
 * expression's value.
 */
using Velvizo.Extensibility.Operation;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Running;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Setters;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    sealed class StringTryParseDecimalInvariant : ICompiledExpression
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
            [MethodImpl( MethodImplOptions.NoInlining )]
            get;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public async Task<Cell> Execute( IExecutionContext context )
        {
            var text = (string)await Value.Execute( context );

            // NumberStyles.Any allows exponents, parentheses and group separators, so "1e3" gives
            // 1000, "(5)" gives -5 and "1,234.5" gives 1234.5.
            if (decimal.TryParse( text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var parsed ))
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
