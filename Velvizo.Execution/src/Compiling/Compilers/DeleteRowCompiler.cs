/*
 * Compiles the removal of a whole table row into a DeleteRow statement. The call takes one
 * parameter, the row index, which is compiled as an expression. The element id is taken from the
 * ElementIdentifier passed to the constructor. No column or other parameter is involved.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using System;
using System.Runtime.CompilerServices;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Compila método para eliminar una fila completa de una tabla
/// </summary>
internal sealed class DeleteRowCompiler : IStatementCompiler, IMethodCompiler
{
	private readonly HtmlElementType _type;
	private readonly FunctionCompileContext _context;
	private readonly FunctionCall _call;
	private readonly ElementIdentifier _member;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DeleteRowCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
	{
		_type = type;
		_context = context;
		_call = call;
		_member = member;
	}
	public Int32 MinParameters
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			// MinParameters and MaxParameters are both 1, so the call must pass exactly one
			// parameter, the row index.
			return 1;
		}
	}
	public Int32 MaxParameters
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			return 1;
		}
	}
	public Boolean AcceptsElementType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			// Rows exist only on tables, so any other element type is not accepted.
			return _type == HtmlElementType.Table;
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	public ICompiledStatement Compile()
	{
		// Compile reads Parameters[0] without checking the count, so the single parameter must
		// already have been validated.
		return new DeleteRow
		{
			ElementId = _member.ElementId,
			RowIndex = _call.Parameters[0].CompileExpression(_context)
		};
	}
}
}
