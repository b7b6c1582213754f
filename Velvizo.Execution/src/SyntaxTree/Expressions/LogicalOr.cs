using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// An OR operator expression extract (||)
public sealed class LogicalOr : IExpression {
    // Left operand operand
    public IExpression LeftSide { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // Right operand operand
    public IExpression RightSide { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Construct an expression operator
    [MethodImpl(MethodImplOptions.NoInlining)] public LogicalOr(IToken token) {
        FirstToken = token;
    }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // Create the IL
        return new CompiledOr() { LeftSide = LeftSide.CompileExpression(context), RightSide = RightSide.CompileExpression(context) };
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        Cell left, right;
        // A non-constant operand on either side stops the fold, and any error report comes from
        // that operand.
        if (CompileTools.CompileOperands(context, LeftSide, RightSide, out left, out right) == false) {
            // An empty cell satisfies the out parameter when no constant exists.
            value = new Cell();
            return false;
        }
        // Both sides are computed before the OR, so folding never skips the right operand even
        // when the left is true.
        value = (Cell) (((bool)left) || ((bool)right));
        return true;
    }
}

}
