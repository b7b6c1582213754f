/*
 * An expression that reverses protection on a piece of text. Execute evaluates Text and then Scope
 * and upper-cases the scope name. It passes both to the static Unprotect, which maps the name to
 * CryptScope.User or CryptScope.Machine and returns the Crypt.Unprotect result as a Cell. Any
 * other scope name throws ArgumentException.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    [Serializable]
    internal sealed class UtilUnprotect : ICompiledExpression
    {
        private ICompiledExpression text;

        public ICompiledExpression Text {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return text;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                text = value;
            }
        }

        private ICompiledExpression scope;

        public ICompiledExpression Scope {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return scope;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                scope = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute(IExecutionContext context)
        {
            var text = (string)await Text.Execute(context);
            // ToUpperInvariant makes the comparison in Unprotect independent of the current
            // culture.
            var scope = ((string)await Scope.Execute(context)).ToUpperInvariant();
            return Unprotect(text, scope);
        }

        /// <summary>
        /// Callable without an instance; expects scope already normalized as Execute does, because
        /// it is compared to the ScopeNames constants by ordinal string equality.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Cell Unprotect(
            string text,
            string scope)
        {
            if(scope == ScopeNames.User) { return (Cell)Crypt.Unprotect(text, CryptScope.User); }
            if(scope == ScopeNames.Machine) { return (Cell)Crypt.Unprotect(text, CryptScope.Machine); }
            throw new ArgumentException(nameof(scope));
        }
    }
}
