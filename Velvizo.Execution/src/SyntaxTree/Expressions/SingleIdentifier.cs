using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// A single identifier expression extract
public sealed class SingleIdentifier : IExpression {
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The text of the identifier
    public string Identifier { [MethodImpl(MethodImplOptions.NoInlining)] get { return FirstToken.Text; } }
    // Construct an expression operator
    [MethodImpl(MethodImplOptions.NoInlining)] public SingleIdentifier(IToken token) {
        FirstToken = token;
    }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // Begin single identifier compilation
        SingleIdentifierCompiler compiler = new SingleIdentifierCompiler(context, this);
        // Runtime lookup of the name is left entirely to the identifier compiler.
        return compiler.Compile();
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        // Look up a constant value
        if (context.TryGetConstantValue(FirstToken.Text, out value)) {
            // Only names the context knows as constants fold; variables and anything else fall
            // through to the error.
            return true;
        }
        // (0016 compile time value expected)
        context.Errors.Add(FirstToken, "err0016");
        // The error has been logged against the identifier token, and value holds whatever the
        // failed lookup left in it.
        return false;
    }
}

}
