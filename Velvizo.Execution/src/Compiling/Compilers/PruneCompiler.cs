/*
 * Compiles a prune statement into a CompiledPrune. Its array descriptor holds the variable
 * resolved from the array expression's first token, plus the compiled subscripts.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.SyntaxTree.Statements;
  using Velvizo.Execution.Compiling.Deployment.Common;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;

  internal sealed class PruneCompiler
  {
    private readonly FunctionCompileContext _context;

    private readonly PruneStatement _statement;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public PruneCompiler(FunctionCompileContext context, PruneStatement statement)
    {
      _context = context;
      _statement = statement;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // keepInContext comes from the variable lookup and is passed to the descriptor unchanged.
      _context.CompileVariable(_statement.ArrayExpression.FirstToken, out var variableId, out var keepInContext);
      var statement = new CompiledPrune
      {
        Descriptor = new CompiledArrayDescriptor(variableId, keepInContext)
      };
      // Each subscript is compiled in source order. With no subscripts, the Subscripts list stays
      // empty.
      foreach (var subscript in _statement.ArrayExpression.Parameters)
      {
        statement.Descriptor.Subscripts.Add(subscript.CompileExpression(_context));
      }
      return statement;
    }
  }
}
