/*
 * Compiles a message call on a table or component element into a GridMessage or ComponentMessage
 * statement. Compile picks the table path or the component path from the element type. Each path
 * first compiles the position expressions (row and column, or a single index) and then resolves
 * the final parameter through CompileArray into a variable id and a local flag. The element id
 * always comes from the ElementIdentifier passed to the constructor, and the statement is built
 * only from positions and the result variable.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;
using System.Runtime.CompilerServices;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Responsable de compilar mensajes enviados al navegador
/// </summary>
internal sealed class ComponentMessageCompiler : IStatementCompiler, IMethodCompiler
{
	private readonly Velvizo.CommonUI.Reference.HtmlElementType _type;
	private readonly FunctionCompileContext _context;
	private readonly Velvizo.Execution.SyntaxTree.Expressions.FunctionCall _call;
	private readonly ElementIdentifier _member;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ComponentMessageCompiler(CommonUI.Reference.HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
	{
		_type = type;
		_context = context;
		_call = call;
		_member = member;
	}
	/// <summary>
	/// A table message takes row, column and result variable; a component message takes index and
	/// result variable. MaxParameters equals this, so the count is exact.
	/// </summary>
	public Int32 MinParameters
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			if (_type == HtmlElementType.Table)
			{
				return 3;
			}
			return 2;
		}
	}
	public Int32 MaxParameters
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			return MinParameters;
		}
	}
	public Boolean AcceptsElementType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			// Only tables and components accept messages; any other element type is rejected here
			// rather than in Compile.
			return _type == HtmlElementType.Table || _type == HtmlElementType.Component;
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	public ICompiledStatement Compile()
	{
		// Every type other than Table takes the component path, so Compile itself does not reject
		// unsupported types; AcceptsElementType is the filter.
		if (_type == HtmlElementType.Table)
		{
			return CompileTable();
		}
		return CompileComponent();
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileTable()
	{
		ICompiledExpression row = _call.Parameters[0].CompileExpression(_context);
		ICompiledExpression col = _call.Parameters[1].CompileExpression(_context);
		// The third parameter must name the variable that receives the result. For example, a call
		// (r, c, ref v) gives Row from r, Col from c and VariableId from v.
		CompileArray(_call.Parameters[2], out Int32 variableId, out Boolean local);
		return new GridMessage
		{
			ElementId = _member.ElementId,
			Row = row,
			Col = col,
			VariableId = variableId,
			Local = local
		};
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private void CompileArray(IExpression parameter, out Int32 variableId, out Boolean local)
	{
		var reference =  parameter as RefOutParameter;
		// The `as` cast yields null for any other expression kind, so plain expressions and out
		// parameters both fall into the error branch; only a by-reference parameter is accepted.
		if (reference != null && reference.Sense == Execution.SyntaxTree.Interfaces.ParameterSense.ParameterRef)
		{
			// The name token is resolved by the context into the variable's id and whether it is
			// local to the function.
			_context.CompileVariable(reference.NameToken, out variableId, out local);
		}
		else
		{
			// On error the outputs still get defaults (variable 0, not local) so the caller can
			// keep building the statement while the error is reported.
			_context.Errors.Add(
				parameter.FirstToken,
				"Parámetro esperado: Variable de resultados"
			);
			variableId = 0;
			local = false;
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileComponent()
	{
		// For a component, parameter 0 is the index and parameter 1 the result variable. For
		// example, (i, ref v) gives Index from i and VariableId from v.
		ICompiledExpression index = _call.Parameters[0].CompileExpression(_context);
		CompileArray(_call.Parameters[1], out Int32 variableId, out Boolean local);
		return new ComponentMessage
		{
			ElementId = _member.ElementId,
			Index = index,
			VariableId = variableId,
			Local = local
		};
	}
}
}
