/*
 * Compiles an insert statement by first compiling the target table node, then the field values
 * against that table's id and cursor name. If either step fails, the result is a
 * CompiledErrorStatement instead of a CompiledInsert, and a failed table means the values are
 * never compiled.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Compiling.Compilers
{
  internal sealed class InsertCompiler
  {
    private readonly FunctionCompileContext _context;
    private readonly InsertStatement _statement;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InsertCompiler(FunctionCompileContext context, InsertStatement statement)
    {
      _context = context;
      _statement = statement;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      var compilerTableNode = new TableNodeCompiler(_context, _statement.Table);
      var compilerValues = new FieldValuesCompiler(_context, _statement.Values);
      CompiledTableNode tableNode;
      if (!compilerTableNode.Compile(out tableNode))
        return new CompiledErrorStatement();
      CompiledFieldValues fieldValues;
      // The values need the table id and cursor name, so they can only be compiled after the table
      // succeeds.
      if (!compilerValues.Compile(tableNode.TableId, tableNode.CursorName, out fieldValues))
        return new CompiledErrorStatement();
      return new CompiledInsert
      {
        Table = tableNode,
        Values = fieldValues,
      };
    }
  }
}
