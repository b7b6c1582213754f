/*
 * Evaluates an expression and returns a Cell telling whether the string looks like an email
 * address. One pass splits the text at '@', checking characters before it with
 * ValidAddressCharacter and characters after it with ValidServerCharacter. Exactly one '@' is
 * required, with at least one character on each side.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable()]
    internal sealed class WebIsValidEmail : ICompiledExpression
    {
        private ICompiledExpression email;

        public ICompiledExpression Email
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return email;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set 
            {
                email = value;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public async Task<Cell> Execute( IExecutionContext context )
        {
            var email = await Email.Execute( context );

            // The bool is widened to bool? before the Cell conversion; the value passed in is
            // never null, since IsValid returns a plain bool.
            return ( Cell )( bool? )IsValid( ( string )email );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static bool IsValid( string email )
        {
            // Null and empty strings give false without scanning.
            return !string.IsNullOrEmpty( email ) && IsValidNonEmpty( email );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static bool IsValidNonEmpty( string email )
        {
            var end = email.Length;
            var first = 0;
            var second = 0;
            var foundAt = false;
            var invalid = false;

            for ( var index = 0; index < end && ! invalid; ++ index )
            {
                var ch = email[ index ];

                if ( ch == '@' )
                {
                    // A second '@' finds foundAt already true and sets invalid, which also ends
                    // the loop.
                    invalid = foundAt;
                    foundAt = true;
                }
                else if ( foundAt )
                {
                    invalid = ! ValidServerCharacter( ch );
                    ++ second;
                }
                else
                {
                    invalid = ! ValidAddressCharacter( ch );
                    ++ first;
                }

            }

            // Examples: "a@b" gives first 1 and second 1, so true; "@b" fails on first, "a@" fails
            // on second, and "a@@b" fails on invalid.
            return ! invalid && foundAt && first > 0 && second > 0;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static bool ValidAddressCharacter( char ch )
        {
            return IsLetterOrDigit( ch ) || IsSpecialCharacter( ch );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static bool IsLetterOrDigit( char ch )
        {
            // Only ASCII letters and digits pass the ranges. The final call also admits
            // IsSpecialCharacter's set, so ValidServerCharacter accepts that set too.
            return
                ch >= 'a' && ch <= 'z' ||
                ch >= 'A' && ch <= 'Z' ||
                ch >= '0' && ch <= '9' ||
                IsSpecialCharacter( ch );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static bool IsSpecialCharacter( char ch )
        {
            // Membership test: the character passes when it occurs anywhere in the string returned
            // for 12842.
            return EncryptedStrings.Get( 12842 ).IndexOf( ch ) >= 0;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static bool ValidServerCharacter( char ch )
        {
            return IsLetterOrDigit( ch ) || ch == '-';
        }
    }
}
