/*
 * Compiles a DELETE statement by resolving its table node first and then its WHERE conditions
 * against that table. It returns a CompiledDelete holding both, or a CompiledErrorStatement as
 * soon as either step fails.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Compilador auxiliar de sentencias DELETE
/// </summary>
internal sealed class DeleteCompiler
{
	private readonly FunctionCompileContext _context;
	private readonly DeleteStatement _statement;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DeleteCompiler(FunctionCompileContext context, DeleteStatement statement)
	{
		_context = context;
		_statement = statement;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	public ICompiledStatement Compile()
	{
		var tableNode = new TableNodeCompiler(_context, _statement.Table);
		var conditions = new ConditionsCompiler(_context, _statement.Conditions);
		if (!tableNode.Compile(out CompiledTableNode node))
		{
			return new CompiledErrorStatement();
		}
		// The conditions need the table id and cursor name from the table step. Field names in the
		// conditions must be prefixed with that cursor name.
		if (!conditions.Compile(node.TableId, node.CursorName, out CompiledConditions matchedConditions))
		{
			return new CompiledErrorStatement();
		}
		return new CompiledDelete
		{
			Table = node,
			Conditions = matchedConditions
		};
	}
}
}
