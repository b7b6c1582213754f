/*
 * Compiles a class-test method call on an element into a HasClass expression. The call takes
 * exactly one argument, the class name, which is compiled as an expression in the caller's context
 * and paired with the target element's id. Any element type is accepted.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;

namespace Velvizo.Execution.Compiling.Compilers
{
  internal sealed class HasClassCompiler : IFunctionCompiler, IMethodCompiler
  {
    private readonly MethodCompiler.CompilerParameters _param;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public HasClassCompiler(MethodCompiler.CompilerParameters parameters)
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
    public ICompiledExpression CompileExpression()
    {
      // Index 0 is the only argument allowed by the minimum and maximum of 1.
      return new HasClass
      {
        ElementId = _param.Identifier.ElementId,
        ClassName = _param.Call.Parameters[0].CompileExpression(_param.Context),
      };
    }
  }
}
