/*
 * Compiles a call that loads a component into a page element into one of four compiled statements,
 * chosen by the load type given at construction. Depending on that type, zero, one or two leading
 * arguments are positional (an index, or a row and a column). The argument right after them is the
 * component, which ComponentDescriptorCompiler turns into a descriptor, and every argument after
 * the component becomes a component parameter. Each private Compile method sets
 * _firstParameterIndex before CompileVerifyCall runs, because both the descriptor compiler and
 * CompileParameters read it.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cell = Velvizo.Extensibility.Operation.Cell;
namespace Velvizo.Execution.Compiling.Compilers
{
/// <summary>
/// Objeto responsable de compilar llamadas a funciones que cargan controles en el navegador.
/// </summary>
internal sealed class ComponentLoadCompiler : IStatementCompiler, IMethodCompiler
{
	private readonly Velvizo.CommonUI.Reference.HtmlElementType _type;
	private readonly FunctionCompileContext _context;
	private readonly Velvizo.Execution.SyntaxTree.Expressions.FunctionCall _call;
	private readonly String _elementId;
	private readonly ComponentLoadType _loadType;
	/// <summary>
	/// Position in _call.Parameters of the first argument passed on to the component. It is one
	/// past the component argument: 1 for Load, Append and Replace, 2 for Insert and 3 for Grid.
	/// </summary>
	private int _firstParameterIndex;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public ComponentLoadCompiler(CommonUI.Reference.HtmlElementType type, FunctionCompileContext context, FunctionCall call, String elementId, ComponentLoadType loadType)
	{
		_type = type;
		_context = context;
		_call = call;
		_elementId = elementId;
		_loadType = loadType;
	}
	/// <summary>
	/// Compila el método en un estamento
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]

	public ICompiledStatement Compile()
	{
		switch (_loadType)
		{
			case ComponentLoadType.Load:
			case ComponentLoadType.Append: 
				return CompileLoadAppend();
			case ComponentLoadType.Insert: // Parámetro adicional Index
				return CompileInsert();
			case ComponentLoadType.Replace:
                return CompileReplace(); // Implementación de Web.Replace()
            default: // Otro caso verificado con CheckExpectedValue() 
				// Any load type other than the four listed above is passed to
				// Cell.CheckExpectedValue against Grid before the call is treated as a grid load.
				Cell.CheckExpectedValue(ComponentLoadType.Grid, _loadType);
				return CompileGrid();
		}
	}
	public Boolean AcceptsElementType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			// Grid targets must be tables, while every other load type targets component elements.
			if (_loadType == ComponentLoadType.Grid)
			{
				return _type == HtmlElementType.Table;
			}
			return _type == HtmlElementType.Component;
		}
	}
	public Int32 MinParameters
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			// Counts the positional arguments plus the component: row, column and component for
			// Grid, index and component for Insert, and only the component otherwise.
			if (_loadType == ComponentLoadType.Grid)
			{
				return 3;
			}
			if (_loadType == ComponentLoadType.Insert)
			{
				return 2;
			}
			return 1;
		}
	}
	public Int32 MaxParameters
	{
		[MethodImpl(MethodImplOptions.NoInlining)]

		get
		{
			return 999;
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileLoadAppend()
	{
		_firstParameterIndex = 1;
		return CompileVerifyCall(_call.Parameters[0]);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileInsert()
	{
		_firstParameterIndex = 2;
		return CompileVerifyCall(_call.Parameters[1]);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileGrid()
	{
		_firstParameterIndex = 3;
		// Arguments 0 and 1 are the row and column, which CompileGridCall compiles later, so the
		// component sits at index 2.
		return CompileVerifyCall(_call.Parameters[2]);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileReplace()
	{
		_firstParameterIndex = 1;
		ICompiledStatement result = CompileVerifyCall(_call.Parameters[0]);
		// This is reached only after the component descriptor and its parameters have been
		// compiled.
		_context.NotifyUnconditionalReturn(); // Notifica a contexto que NO puede haber nada después
		return result;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileVerifyCall(IExpression objectParameter)
	{
		// The descriptor compiler receives the whole call plus _firstParameterIndex, not just the
		// component expression, so the index must already be set here.
		var compiler = new ComponentDescriptorCompiler(_context, _call, objectParameter, _firstParameterIndex);
		IComponentDescriptor component = compiler.Compile();
		return CompileFormCall(component);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileFormCall(IComponentDescriptor component)
	{
		switch (_loadType)
		{
			case ComponentLoadType.Grid: /* Grid */
                return CompileGridCall(component);
			case ComponentLoadType.Load: /* Load */
                return CompileLoadCall(component);
			case ComponentLoadType.Append: /* Append */
                return CompileAppendCall(component);
			case ComponentLoadType.Replace: /* Replace */
                return CompileReplaceCall(component);
			default: // Insert
				Cell.CheckExpectedValue(ComponentLoadType.Insert, _loadType);
				return CompileInsertCall(component);
		}
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileInsertCall(IComponentDescriptor component)
	{
		// The insert position is argument 0, which comes ahead of the component at argument 1.
		return new ComponentInsert
		{
			ElementId = _elementId,
			Component = component,
			Parameters = CompileParameters(),
			Index = _call.Parameters[0].CompileExpression(_context)
		};
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileAppendCall(IComponentDescriptor component)
	{
		// Append reuses ComponentInsert with a constant index of -1 instead of a user argument, so
		// Append and Insert differ only in where the index comes from.
		return new ComponentInsert
		{
			ElementId = _elementId,
			Component = component,
			Parameters = CompileParameters(),
			Index = new CompiledLiteral((Cell) new Int32?(-1))
		};
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileLoadCall(IComponentDescriptor component)
	{
		return new ComponentLoad
		{
			ElementId = _elementId,
			Component = component,
			Parameters = CompileParameters()
		};
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileGridCall(IComponentDescriptor component)
	{
		// Row and column are compiled from arguments 0 and 1, and the component parameters start
		// after the component at argument 2.
		return new ComponentLoadGrid
		{
			ElementId = _elementId,
			Row = _call.Parameters[0].CompileExpression(_context),
			Col = _call.Parameters[1].CompileExpression(_context),
			Component = component,
			Parameters = CompileParameters()
		};
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private ICompiledStatement CompileReplaceCall(IComponentDescriptor component)
	{
		return new Deployment.Library.WebReplace
		{ // Parámetros son componente + parámetros adicionales, sin índice
			Component = component,
			Parameters = CompileParameters()
		};
	}
	[MethodImpl(MethodImplOptions.NoInlining)]

	private List<ICompiledExpression> CompileParameters()
	{
		var parameters = new List<ICompiledExpression>();
		// For example, Insert(i, comp, a, b) has Count 4 and starts at 2, giving [a, b]. A call
		// with no extra arguments gives an empty list.
		for (var i = _firstParameterIndex; i < _call.Parameters.Count; i++)
		{
			parameters.Add(_call.Parameters[i].CompileExpression(_context));
		}
		return parameters;
	}
}
}
