using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// A signed positive expression extract (+)
internal sealed class UnaryPositive : IExpression {
    // The operand
    public IExpression Operand { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Construct an expression operator
    [MethodImpl(MethodImplOptions.NoInlining)] public UnaryPositive(IToken token) {
        FirstToken = token;
    }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // Create the IL
        return new CompiledPositive() { Operand = Operand.CompileExpression(context) };
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        Cell inner;
        // Failure passes up unchanged, and the operand reports its own error.
        if (Operand.CompileValue(context, out inner) == false) {
            value = new Cell();
            return false;
        }
        value = Calculate(inner);
        return true;
    }
    // Do the local arithmetic
    [MethodImpl(MethodImplOptions.NoInlining)] internal static Cell Calculate(Cell inner) {
        // Unary plus only normalises the type: numbers come back unchanged in their own type.
        switch (inner.Type) {
            case CellDataTypeEnum.DataTypeBool: return CalculateBool(inner);
            case CellDataTypeEnum.DataTypeDouble: return (Cell)((decimal)inner);
            case CellDataTypeEnum.DataTypeLong: return (Cell)((long)inner);
            case CellDataTypeEnum.DataTypeInt: return (Cell)((int)inner);
        }
        // Any other type is cast to double, so a non-numeric cell becomes a number.
        return (Cell)((double)inner);
    }
    // Convert a boolean to an integer
    [MethodImpl(MethodImplOptions.NoInlining)] private static Cell CalculateBool(Cell inner) {
        // Booleans become integers: true gives 1 and false gives 0, the mirror of unary negative.
        return (((bool)inner)) ? ((Cell)1) : ((Cell)0);
    }
}

}
