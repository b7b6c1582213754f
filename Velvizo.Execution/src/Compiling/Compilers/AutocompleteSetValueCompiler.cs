using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a statement compiler for an AutocompleteSetValue element expression.
	/// </summary>
	internal sealed class AutocompleteSetValueCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// 	Creates a new instance of an AutocompleteSetValueCompiler.
		/// </summary>
		/// <param name="context">
		/// 	The system-wide context for all applications.
		/// </param>
		/// <param name="type">
		/// 	The type of HTML element you are referencing.
		/// </param>
		/// <param name="call">
		/// 	An expression that represents a call to a method.
		/// </param>
		/// <param name="member">
		/// 	The element that is the target of the call to the method.
		/// </param>
		public AutocompleteSetValueCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
		}

		/// <summary>
		/// 	Determines whether this compiler accepts as target of its methods a given element type.
		/// </summary>
		public bool AcceptsElementType { get { return _type == HtmlElementType.Input || _type == HtmlElementType.Table; } }

		/// <summary>
		/// 	Compiles the method into a compiled statement that can be collected and executed by a VirtualMachine when executing an application.
		/// </summary>
		/// <returns>
		/// 	An <see cref="ICompiledStatement">ICompiledStatement</see> that represents the methods performed in the user interface.
		/// </returns>
		public ICompiledStatement Compile()
		{
			return _type == HtmlElementType.Input ? CompileInput() : CompileGrid();
		}

		/// <summary>
		/// 	Gets the minimum number of arguments that the call must specify.
		/// </summary>
		public int MinParameters { get { return CompileTools.CellParameterCount(_type) + 2; } }

		/// <summary>
		/// 	Gets the maximum number of arguments that the call can specify.
		/// </summary>
		public int MaxParameters { get { return CompileTools.CellParameterCount(_type) + 2; } }

		private ICompiledStatement CompileInput()
		{
			return new AutocompleteSetValue(_member.ElementId, _call.Parameters[0].CompileExpression(_context), _call.Parameters[1].CompileExpression(_context));
		}

		private ICompiledStatement CompileGrid()
		{
			// For a grid, the row and column take indexes 0 and 1, which shifts the key and text
			// to indexes 2 and 3.
			return new AutocompleteSetValueGrid
			{
				ElementId = _member.ElementId,
				RowIndex = _call.Parameters[0].CompileExpression(_context),
				ColIndex = _call.Parameters[1].CompileExpression(_context),
				ValueKey = _call.Parameters[2].CompileExpression(_context),
				Text = _call.Parameters[3].CompileExpression(_context)
			};
		}
	}
}
