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
	/// 	Implements a statement compiler for an AutocompleteAddItem element expression.
	/// </summary>
	internal sealed class AutocompleteAddItemCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// 	Creates a new instance of an AutocompleteAddItemCompiler.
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
		public AutocompleteAddItemCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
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
			// Any type other than Grid takes the input path; AcceptsElementType limits the types
			// to Input and Grid.
			return _type == HtmlElementType.Table ? CompileGrid() : CompileInput();
		}

		/// <summary>
		/// 	Gets the minimum number of arguments that the call must specify.
		/// </summary>
		public int MinParameters { get { return CompileTools.CellParameterCount(_type) + 2; } }

		/// <summary>
		/// 	Gets the maximum number of arguments that the call can specify.
		/// </summary>
		public int MaxParameters { get { return CompileTools.CellParameterCount(_type) + 3; } }

		/// <summary>
		/// 	Determines whether this compiler accepts as target of its methods a given element type.
		/// </summary>
		public bool AcceptsElementType { get {  return _type == HtmlElementType.Input || _type == HtmlElementType.Table; } }

		private ICompiledStatement CompileInput()
		{
			return new AutocompleteAddItem
			{
				ElementId = _member.ElementId,
				Key = GetParameterOrEmptyString(0),
				Text = GetParameterOrEmptyString(1),
				Subtitle = GetParameterOrEmptyString(2)
			};
		}

		/// <summary>
		/// Arguments beyond those the call supplied become empty string literals, so an omitted
		/// subtitle compiles to "" rather than failing on the index.
		/// </summary>
		private ICompiledExpression GetParameterOrEmptyString(int index)
		{
			return _call.Parameters.Count > index ? _call.Parameters[index].CompileExpression(_context) : new CompiledLiteral("");
		}

		/// <summary>
		/// The grid layout is row, column, key, title, subtitle. Only the trailing subtitle can
		/// actually be missing, given MinParameters.
		/// </summary>
		private ICompiledStatement CompileGrid()
		{
			return new AutocompleteAddItemGrid
			{
				ElementId = _member.ElementId,
				RowIndex = GetParameterOrEmptyString(0),
				ColIndex = GetParameterOrEmptyString(1),
				Key = GetParameterOrEmptyString(2),
				Title = GetParameterOrEmptyString(3),
				Subtitle = GetParameterOrEmptyString(4)
			};
		}
	}
}
