/*
 * Compiles the remove method of an element into a ComponentRemove statement that carries the
 * element id and the compiled index argument. The constructor takes the element type, context,
 * call and identifier. AcceptsElementType reports true only when the element is a select, so other
 * element types fail this check.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.CommonUI.Reference;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;

  internal sealed class RemoveCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly HtmlElementType _type;

    private readonly FunctionCompileContext _context;

    private readonly FunctionCall _call;

    private readonly ElementIdentifier _member;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RemoveCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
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
      get { return _type == HtmlElementType.Select; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // The single argument becomes Index. It is indexed directly, so the call needs one argument
      // before Compile runs. No range check is made here.
      return new ComponentRemove
      {
        ElementId = _member.ElementId,
        Index = _call.Parameters[0].CompileExpression(_context)
      };
    }
  }
}
