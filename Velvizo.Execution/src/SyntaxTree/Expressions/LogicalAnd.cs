using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// An AND operator expression extract (&&)
public sealed class LogicalAnd : IExpression {
    // Left operand operand
    public IExpression LeftSide { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // Right operand operand
    public IExpression RightSide { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Construct an expression operator
    [MethodImpl(MethodImplOptions.NoInlining)] public LogicalAnd(IToken token) {
        FirstToken = token;
    }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // Create the IL
        return new CompiledAnd() { LeftSide = LeftSide.CompileExpression(context), RightSide = RightSide.CompileExpression(context) };
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        Cell left, right;
        // If either operand is not a compile time constant, no value is folded and false is
        // returned; the error for that case is left to the operand that failed.
        if (CompileTools.CompileOperands(context, LeftSide, RightSide, out left, out right) == false) {
            // The out value must still be assigned, so an empty cell is returned alongside false.
            value = new Cell();
            return false;
        }
        // Both operands are already evaluated here, so the fold has no short-circuit; each side is
        // cast to bool whatever its cell type.
        value = (Cell) (((bool)left) && ((bool)right));
        return true;
    }
}

}
