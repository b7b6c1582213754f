/*
 * Compiles the table method that sets an attribute on a cell into a SetCellAttribute statement.
 * The four arguments are, in order, row index, column index, attribute and value, and
 * AcceptsElementType reports true only for tables. The constructor's cellContents flag is copied
 * onto the statement, so the same compiler can produce either setting of that flag.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.CommonUI.Reference;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;

  internal sealed class SetCellAttributeCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly HtmlElementType _type;

    private readonly FunctionCompileContext _context;

    private readonly FunctionCall _call;

    private readonly ElementIdentifier _member;

    /// <summary>
    /// Passed through unchanged as CellContents; this compiler does not branch on it.
    /// </summary>
    private readonly bool _cellContents;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SetCellAttributeCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member, bool cellContents)
    {
      _type = type;
      _context = context;
      _call = call;
      _member = member;
      _cellContents = cellContents;
    }

    public int MinParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 4; }
    }

    public int MaxParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 4; }
    }

    public bool AcceptsElementType
    {
      // Any element type other than Table makes this property false.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _type == HtmlElementType.Table; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // Arguments 0 to 3 are indexed without checks, so all four must exist. For example, a call
      // with arguments r, c, name and v sets RowIndex to r, ColIndex to c, Attribute to name and
      // Value to v, each compiled in that order.
      return new SetCellAttribute
      {
        ElementId = _member.ElementId,
        CellContents = _cellContents,
        RowIndex = _call.Parameters[0].CompileExpression(_context),
        ColIndex = _call.Parameters[1].CompileExpression(_context),
        Attribute = _call.Parameters[2].CompileExpression(_context),
        Value = _call.Parameters[3].CompileExpression(_context)
      };
    }
  }
}
