using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.SyntaxTree.Expressions
{

// A signed negative expression extract (-)
public sealed class UnaryNegative : IExpression {
    // The operand
    public IExpression Operand { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    // The first bit of text in the expression
    public IToken FirstToken { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    // Construct an expression operator
    [MethodImpl(MethodImplOptions.NoInlining)] public UnaryNegative(IToken token) {
        FirstToken = token;
    }
    // Compile the expression into intermediate language
    [MethodImpl(MethodImplOptions.NoInlining)] public ICompiledExpression CompileExpression(ICompileContext context) {
        // Create the IL
        return new CompiledNegative() { Operand = Operand.CompileExpression(context) };
    }
    // Compile the value if it is a constant
    [MethodImpl(MethodImplOptions.NoInlining)] public bool CompileValue(ICompileContext context, out Cell value) {
        Cell inner;
        // A non-constant operand stops the fold, with the operand reporting its own error.
        if (Operand.CompileValue(context, out inner) == false) {
            value = new Cell();
            return false;
        }
        value = Calculate(inner);
        return true;
    }
    // Do the local arithmetic
    [MethodImpl(MethodImplOptions.NoInlining)] internal static Cell Calculate(Cell inner) {
        // The result keeps the operand's numeric type, so -5 as Integer stays Integer and -5 as
        // Long stays Long.
        switch (inner.Type) {
            case CellDataTypeEnum.DataTypeBool: return CalculateBool(inner);
            case CellDataTypeEnum.DataTypeDouble: return (Cell)(-((decimal)inner));
            // Negating int.MinValue wraps back to itself unless the build checks overflow.
            case CellDataTypeEnum.DataTypeInt: return (Cell)(-((int)inner));
            case CellDataTypeEnum.DataTypeLong: return (Cell)(-((long)inner));
        }
        // Any type not listed, including strings, is cast to double before negating.
        return (Cell)(-((double)inner));
    }
    // Negate a boolean as an integer
    [MethodImpl(MethodImplOptions.NoInlining)] private static Cell CalculateBool(Cell inner) {
        // Negated booleans become integers: true gives -1 and false gives 0.
        return (((bool)inner)) ? ((Cell)(-1)) : ((Cell)0);
    }
}

}
