/*
 * Compiles a server-lock statement into a CompiledServerlock that holds the compiled lock
 * expression, the main block and an optional fail block.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Deployment.Blocks;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Statements;

  internal sealed class ServerlockCompiler
  {
    private readonly FunctionCompileContext _context;

    private readonly ServerLockStatement _statement;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ServerlockCompiler(FunctionCompileContext context, ServerLockStatement statement)
    {
      _context = context;
      _statement = statement;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // The expression, main block and fail block compile in that order, and both blocks use the
      // ServerlockBlock block type.
      return new CompiledServerlock
      {
        Expression = _statement.Expression.CompileExpression(_context),
        MainBlock = _statement.MainBlock.CompileBlock(_context, BlockTypes.ServerlockBlock),
        FailBlock = GetCompiledFailBlock()
      };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private CompiledBlock GetCompiledFailBlock()
    {
      // A missing fail block stays null in the compiled statement rather than becoming an empty
      // block.
      if (_statement.OptionalFailBlock == null)
      {
        return null;
      }
      return _statement.OptionalFailBlock.CompileBlock(_context, BlockTypes.ServerlockBlock);
    }
  }
}
