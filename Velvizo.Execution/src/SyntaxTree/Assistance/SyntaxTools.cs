using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Assistance
  {
  internal static class SyntaxTools
    {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static IStatement GetInnerScope(this IStatement statement, int position)
      {
      // The statements inside the scope, like if, while, etc, are blocks.
      // The caret might be inside one of these blocks.

      IBlockStatement scope = statement as IBlockStatement;
      if (scope != null)
        return GetBlockInnerScope(scope, position);

      // This code only look at scope blocks. This statement is not definitelly a scope,
      // the user might be typing the scope opener token, that will make it become a actual scope.
      // Since the user might be writting the opener token, it's unsafe to look into the scope.
      // use the parent scope instead.
      return statement;
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static IStatement GetBlockInnerScope(this IBlockStatement statement, int position)
      {
      // Blocks are checked in order; the first one whose closing token is at or after the caret
      // decides the result.
      foreach (IBlock block in statement.ListBlocks())
        {
        // A caret in an empty block or before its first statement stays in the enclosing
        // statement.
        if (position <= block.ClosingToken.CharIndex && (block.Statements.Count == 0 || position < block.Statements[0].FirstToken.CharIndex))
          return statement;

        if (position <= block.ClosingToken.CharIndex)
          return GetInnerScope(block, position);
        }

      return statement;
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static IStatement GetInnerScope(this IBlock block, int position)
      {
      // Walks backwards to find the last statement starting at or before the caret; stops above
      // index 0 so the first statement is the fallback.
      for (int idx = block.Statements.Count - 1; idx > 0; idx--)
        {
        IStatement statement = block.Statements[idx];
        if (statement.FirstToken.CharIndex <= position)
          return GetInnerScope(statement, position);
        }

      // Reached when the caret precedes every later statement; assumes the block has at least one
      // statement, or indexing throws.
      return GetInnerScope(block.Statements[0], position);
      }
    }
  }
