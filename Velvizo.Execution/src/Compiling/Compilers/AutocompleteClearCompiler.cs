using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// 	Implements a statement compiler for an AutocompleteClear element expression.
	/// </summary>
	internal sealed class AutocompleteClearCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// 	Creates a new instance of an AutocompleteClearCompiler.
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
		public AutocompleteClearCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
		}

		/// <summary>
		/// 	Compiles the method into a compiled statement that can be collected and executed by a VirtualMachine when executing an application.
		/// </summary>
		/// <returns>
		/// 	An <see cref="ICompiledStatement">ICompiledStatement</see> that represents the methods performed in the user interface.
		/// </returns>
		public ICompiledStatement Compile()
		{
			// Here the check is reversed from the add-item compiler: anything that is not an Input
			// compiles as a grid.
			return _type == HtmlElementType.Input ? CompileInput() : CompileGrid();
		}

		/// <summary>
		/// 	Gets the minimum number of arguments that the call must specify.
		/// </summary>
		public int MinParameters { get { return CompileTools.CellParameterCount(_type); } }

		/// <summary>
		/// 	Gets the maximum number of arguments that the call can specify.
		/// </summary>
		public int MaxParameters { get { return CompileTools.CellParameterCount(_type); } }

		/// <summary>
		/// 	Determines whether this compiler accepts as target of its methods a given element type.
		/// </summary>
		public bool AcceptsElementType
		{
			get { return _type == HtmlElementType.Input || _type == HtmlElementType.Table; }
		}

		private ICompiledStatement CompileInput()
		{
			// An input needs no arguments; only the element is cleared.
			return new AutocompleteClear { ElementId = _member.ElementId };
		}

		private ICompiledStatement CompileGrid()
		{
			return new AutocompleteClearGrid
			{
				ElementId = _member.ElementId,
				RowIndex = _call.Parameters[0].CompileExpression(_context),
				ColIndex = _call.Parameters[1].CompileExpression(_context)
			};
		}
	}
}
