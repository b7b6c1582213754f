/*
 * Compiles the element method that removes a class into a RemoveClass statement for any element
 * type. It uses the identifier's element id and compiles the first argument as the class name.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Deployment.Methods;
  using Velvizo.Execution.Compiling.Deployment.Statements;

  internal sealed class RemoveClassCompiler : IStatementCompiler, IMethodCompiler
  {
    private readonly MethodCompiler.CompilerParameters _parameters;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RemoveClassCompiler(MethodCompiler.CompilerParameters parameters)
    {
      _parameters = parameters;
    }

    public int MinParameters
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return 1; }
    }

    /// <summary>
    /// Up to two arguments are allowed, but Compile reads only the first. A second argument is not
    /// compiled into the statement.
    /// </summary>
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
      // Parameters[0] is indexed directly, so at least one argument must be present when Compile
      // runs.
      return new RemoveClass
      {
        ElementId = _parameters.Identifier.ElementId,
        ClassName = _parameters.Call.Parameters[0].CompileExpression(_parameters.Context)
      };
    }
  }
}
