/*
 * Evaluates Text and then Scope, upper-cases the scope name, and passes the text to Crypt.Protect
 * with the matching CryptScope, returning the result as a cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
    /// <summary>
    /// The inverse of UtilUnprotect: protects the text for the user or the machine scope.
    /// </summary>
    [Serializable]
    internal sealed class UtilProtect : ICompiledExpression
    {
        public ICompiledExpression Text { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public ICompiledExpression Scope { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Cell> Execute(IExecutionContext context)
        {
            var text = (string)await Text.Execute(context);
            // Matched in any case, as in UtilUnprotect.
            var scope = ((string)await Scope.Execute(context)).ToUpperInvariant();
            // The comparison is against the ScopeNames constants "USER" and "MACHINE", so "user"
            // or "Machine" match once upper-cased.
            if(scope == ScopeNames.User) { return (Cell)Crypt.Protect(text, CryptScope.User); }
            if(scope == ScopeNames.Machine) { return (Cell)Crypt.Protect(text, CryptScope.Machine); }
            // Any other name, empty included, throws ArgumentException after Text has already been
            // evaluated; the exception's message is the word scope, not the value given.
            throw new ArgumentException(nameof(scope));
        }
    }
}
