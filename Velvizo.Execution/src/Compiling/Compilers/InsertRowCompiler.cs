/*
 * Compiles a row-insertion method call on an HTML element into an InsertRow statement carrying the
 * target element's id. The call takes exactly two arguments, the row index and the columns value,
 * each compiled as an expression in the function context. Unlike the attribute compilers, it
 * receives the element type, context, call and identifier as separate constructor arguments, and
 * it accepts only table elements.
 */
using System.Runtime.CompilerServices;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;

namespace Velvizo.Execution.Compiling.Compilers
{
  internal sealed class InsertRowCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly HtmlElementType _type;
    private readonly FunctionCompileContext _context;
    private readonly FunctionCall _call;
    private readonly ElementIdentifier _member;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InsertRowCompiler(HtmlElementType type, FunctionCompileContext context,
      FunctionCall call, ElementIdentifier member)
    {
      _type = type;
      _context = context;
      _call = call;
      _member = member;
    }

    public int MinParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 2; }
    }

    public int MaxParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 2; }
    }

    public bool AcceptsElementType
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _type == HtmlElementType.Table; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // Parameters[0] is the row index and Parameters[1] is the columns value, the two arguments
      // fixed by the minimum and maximum of 2.
      return new InsertRow
      {
        ElementId = _member.ElementId,
        RowIndex = _call.Parameters[0].CompileExpression(_context),
        Columns = _call.Parameters[1].CompileExpression(_context),
      };
    }
  }
}
