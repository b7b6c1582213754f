/*
 * Compiles the element method that sets an attribute into a SetAttribute statement for any element
 * type. It takes exactly two arguments: the attribute name and its value.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Deployment.Statements;

  internal sealed class SetAttributeCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly MethodCompiler.CompilerParameters _param;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SetAttributeCompiler(MethodCompiler.CompilerParameters parameters)
    {
      _param = parameters;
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
      get { return true; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // Both arguments are indexed directly and compiled in order, name first and then value. The
      // call must therefore carry two arguments before Compile runs.
      return new SetAttribute
      {
        ElementId = _param.Identifier.ElementId,
        Attribute = _param.Call.Parameters[0].CompileExpression(_param.Context),
        Value = _param.Call.Parameters[1].CompileExpression(_param.Context)
      };
    }
  }
}
