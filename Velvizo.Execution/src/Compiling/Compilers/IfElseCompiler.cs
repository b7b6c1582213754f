/*
 * Compiles an if, else-if and else chain into a CompiledIfElse. Each branch is compiled in order,
 * and after each one the context's LastBlockReturned tells whether that branch returned. The
 * statement counts as an unconditional return only when no path falls through.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
  internal sealed class IfElseCompiler
  {
    private readonly IfElseStatement _statement;
    private readonly FunctionCompileContext _context;
    private bool _fallsThrough;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IfElseCompiler(FunctionCompileContext context, IfElseStatement statement)
    {
      _statement = statement;
      _context = context;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      var result = new CompiledIfElse();
      // Without an else there is an implicit path that skips every block, so the chain falls
      // through from the start.
      _fallsThrough = _statement.ElseBlock == null;
      foreach (var item in _statement.IfBlocks)
      {
        result.Ifs.Add(new CompiledIfBlock
        {
          Condition = item.Expression.CompileExpression(_context),
          IfBlock = item.Block.CompileBlock(_context, BlockTypes.IfElseBlock),
        });
        CheckFallsThrough();
      }
      if (_statement.ElseBlock != null)
      {
        result.OptionalElse = _statement.ElseBlock.CompileBlock(_context, BlockTypes.IfElseBlock);
        CheckFallsThrough();
      }
      // This lets a value-returning function that ends in this statement pass the return check in
      // FunctionCompiler.
      if (!_fallsThrough)
        _context.NotifyUnconditionalReturn();
      return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckFallsThrough()
    {
      // Once any branch falls through the flag stays true. For example, if the first block returns
      // but the else block does not, the result is true.
      _fallsThrough = _fallsThrough || (!_context.LastBlockReturned);
    }
  }
}
