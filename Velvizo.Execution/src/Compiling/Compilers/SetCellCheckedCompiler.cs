/*
 * Compiles the table method that sets a cell's checked value into a SetCellChecked statement. It
 * uses the element id and three arguments: row index, column index and value. AcceptsElementType
 * reports true only for tables.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.CommonUI.Reference;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;

  internal sealed class SetCellCheckedCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly HtmlElementType _type;

    private readonly FunctionCompileContext _context;

    private readonly FunctionCall _call;

    private readonly ElementIdentifier _member;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SetCellCheckedCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
    {
      _type = type;
      _context = context;
      _call = call;
      _member = member;
    }

    /// <summary>
    /// Minimum and maximum are both 3, so exactly three arguments are expected.
    /// </summary>
    public int MinParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 3; }
    }

    public int MaxParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 3; }
    }

    public bool AcceptsElementType
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _type == HtmlElementType.Table; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // The three arguments are indexed directly and compiled in order. For example, arguments 2,
      // 0 and true give RowIndex from 2, ColIndex from 0 and Value from true.
      return new SetCellChecked
      {
        ElementId = _member.ElementId,
        RowIndex = _call.Parameters[0].CompileExpression(_context),
        ColIndex = _call.Parameters[1].CompileExpression(_context),
        Value = _call.Parameters[2].CompileExpression(_context)
      };
    }
  }
}
