/*
 * Compiles the element method that removes an attribute into a RemoveAttribute statement. The
 * element id comes from the call's identifier and the attribute from the single argument. It
 * accepts any element type and exactly one argument.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Deployment.Statements;

  internal sealed class RemoveAttributeCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly MethodCompiler.CompilerParameters _param;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RemoveAttributeCompiler(MethodCompiler.CompilerParameters parameters)
    {
      _param = parameters;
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
      get { return true; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // Parameters[0] is read without a count check, so the call must have at least one argument
      // by the time Compile runs.
      return new RemoveAttribute
      {
        ElementId = _param.Identifier.ElementId,
        Attribute = _param.Call.Parameters[0].CompileExpression(_param.Context)
      };
    }
  }
}
