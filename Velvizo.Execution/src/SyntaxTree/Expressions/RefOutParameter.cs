using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// A ref or out parameter expression extract
internal sealed class RefOutParameter : IExpression {
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The parameter sense
    public ParameterSense Sense { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // Holds the name of the parameter
    public IToken NameToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // A ref or out marker is only valid as a call argument, so meeting one as an ordinary
        // expression is reported as err0020.
        context.Errors.Add(FirstToken, "err0020");
        // A literal zero is returned so compilation can go on and gather further errors.
        return new CompiledLiteral(0);
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        // This node can never be a constant, so it always reports err0016 and returns false.
        value = new Cell();
        context.Errors.Add(FirstToken, "err0016");
        return false;
    }
}

}
