using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Declares
{
// Form parameters
public sealed class FormParameters {
    // The first token
    public IToken First { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The function parameter tokens
    public List<IToken> Values { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Construct the function form
    [MethodImpl(MethodImplOptions.NoInlining)] public FormParameters() {
        // The list starts empty so callers can add tokens without a null check; the setter is
        // private, so the list itself is never replaced.
        Values = new List<IToken>();
    }
}

}
