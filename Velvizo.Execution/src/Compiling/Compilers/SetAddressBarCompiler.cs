/*
 * Compiles the set-address-bar procedure into a WebSetAddressBar statement. Its component comes
 * from a ComponentDescriptorCompiler built on the call and its first argument.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Deployment.Library;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;

  internal sealed class SetAddressBarCompiler
  {
    private readonly FunctionCompileContext _context;

    private readonly FunctionCall _call;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SetAddressBarCompiler(FunctionCompileContext context, FunctionCall call)
    {
      _context = context;
      _call = call;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // With no arguments, an error is reported and a CompiledErrorStatement takes the statement's
      // place.
      if (_call.Parameters.Count >= 1)
      {
        return Compile(_call.Parameters[0]);
      }
      _context.Errors.Add(_call.FirstToken, "Se requiere al menos un parámetro para la ventana y controladores opcionales.");
      return new CompiledErrorStatement();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ICompiledStatement Compile(Velvizo.Execution.SyntaxTree.Interfaces.IExpression objectParameter)
    {
      // The first argument and the value 1 are handed to ComponentDescriptorCompiler together with
      // the whole call, and its result becomes the statement's component.
      var compiler = new ComponentDescriptorCompiler(_context, _call, objectParameter, 1);
      return new WebSetAddressBar
      {
        Component = compiler.Compile()
      };
    }
  }
}
