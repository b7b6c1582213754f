/*
 * Resolves each WHERE entry of a statement against a table's fields and builds CompiledConditions
 * holding each entry's field id, operator and compiled value. Field names are expected to carry
 * the cursor name and a dot as a prefix, which is stripped before the lookup. Compile must run
 * first, since it sets _table and _compiling for the private helpers.
 */
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Statements;
using System;
using System.Runtime.CompilerServices;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Helper para compilación de expresiones con cláusula IF y WHERE EQUAL
/// </summary>
internal sealed class ConditionsCompiler
{
	private readonly FunctionCompileContext _context;
	private readonly WhereEntries _conditions;
	private CompiledTable _table;
	private CompiledConditions _compiling;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ConditionsCompiler(FunctionCompileContext context, WhereEntries entries)
	{
		_context = context;
		_conditions = entries;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	public Boolean Compile(Int64 tableId, String cursorName, out CompiledConditions compiling)
	{
		_table = _context.System.GetTable(tableId);
		_compiling = new CompiledConditions();
		Boolean error = false;
		// With cursor "c", the entry "c.Name" is looked up as "Name".
		String match = cursorName + ".";
		foreach (WhereEntry condition in _conditions.Entries)
		{
			// The flag is threaded through AddCondition, so once an entry fails it stays true.
			// Every entry is still processed, so each unknown field gets its own error.
			error = AddCondition(error, match, condition);
		}
		compiling = _compiling;
		// The conditions are handed out even on failure, and the result is true only if every
		// field was found.
		return !error;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private Boolean AddCondition(Boolean error, String match, WhereEntry condition)
	{
		String name = GetFieldName(condition, match);
		if (_table.TryGetField(name, out CompiledField field))
		{
			_compiling.Conditions.Add(new CompiledWhereClause
			{
				FieldId = field.Id,
				Operation = condition.Operator,
				Value = condition.Value.CompileExpression(_context)
			});
		}
		else
		{
			error = true;
			_context.Errors.Add(
				condition.FieldToken,
				"El campo indicado no existe en la tabla"
			);
		}
		return error;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private String GetFieldName(WhereEntry condition, String match)
	{
		String name = condition.FieldName;
		// Without the prefix, an error is added here and the full name is still looked up by
		// AddCondition. If that lookup also fails, a second error is reported for the same token.
		if (name.StartsWith(match))
		{
			return name.Substring(match.Length);
		}
		_context.Errors.Add(
			condition.FieldToken,
			"El campo indicado no existe en la tabla"
		);
		return name;
	}
}
}
