using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// A logical not expression extract (!)
public sealed class UnaryLogicalNot : IExpression {
    // The operand
    public IExpression Operand { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Construct an expression operator
    [MethodImpl(MethodImplOptions.NoInlining)] public UnaryLogicalNot(IToken token) {
        FirstToken = token;
    }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // Create the IL
        return new CompiledNot() { Operand = Operand.CompileExpression(context) };
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        Cell inner;
        // When the operand is not constant, false passes up unchanged and the operand has already
        // reported why.
        if (Operand.CompileValue(context, out inner) == false) {
            value = new Cell();
            return false;
        }
        // The operand is cast to bool whatever its stored type, so the result is always a boolean
        // cell.
        value = (Cell)(!((bool)inner));
        return true;
    }
}

}
