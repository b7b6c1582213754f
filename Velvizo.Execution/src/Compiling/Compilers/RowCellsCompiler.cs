/*
 * Compiles the table method that reads a row's cells into a GetRowCells expression. The element id
 * comes from the identifier and the row from the single argument. Unlike the statement compilers,
 * it implements IFunctionCompiler and yields a value, and AcceptsElementType reports true only for
 * tables.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.CommonUI.Reference;
  using Velvizo.Execution.Compiling.Deployment.Expressions;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;

  internal sealed class RowCellsCompiler : IFunctionCompiler, IMethodCompiler
  {
    private readonly HtmlElementType _type;

    private readonly FunctionCompileContext _context;

    private readonly FunctionCall _call;

    private readonly ElementIdentifier _member;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RowCellsCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
    {
      _type = type;
      _context = context;
      _call = call;
      _member = member;
    }

    public int MinParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 1; }
    }

    public int MaxParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 1; }
    }

    public bool AcceptsElementType
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _type == HtmlElementType.Table; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledExpression CompileExpression()
    {
      // Parameters[0] is indexed without a check, so exactly one argument must be present. The row
      // expression is compiled as it stands, with no range check at compile time.
      return new GetRowCells
      {
        ElementId = _member.ElementId,
        Row = _call.Parameters[0].CompileExpression(_context)
      };
    }
  }
}
