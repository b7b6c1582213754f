using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Blocks
{
// A single executable event
public sealed class Event {
    // The token containing the name of the event
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The token containing the event function body
    public Function FunctionBody { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // List of parameters
    public List<EventParameter> Parameters { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Register a simple parameter to be sent in (=name)
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddParameterIn(IToken identifier) {
        // An in parameter leaves OptionalTokenSense unset, which is how it differs from ref and
        // out.
        Parameters.Add(new EventParameter() { TokenName = identifier });
    }
    // Register an out or ref parameter
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddParameterOutRef(IToken sense, IToken identifier) {
        // The sense token records whether the parameter is ref or out.
        Parameters.Add(new EventParameter() { OptionalTokenSense = sense, TokenName = identifier });
    }
    // Construct event
    [MethodImpl(MethodImplOptions.NoInlining)] public Event() {
        // Parameters starts empty and its setter is private, so the Add methods can always append
        // without a null check.
        Parameters = new List<EventParameter>();
    }
}

}
