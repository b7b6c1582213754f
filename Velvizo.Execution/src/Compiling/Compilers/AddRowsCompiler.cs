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
	/// 	Implements a compiler for internal Add methods bound to a user interface element.
	/// </summary>
	internal sealed class AddRowsCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// 	Creates a new instance of an AddRowsCompiler.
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
		public AddRowsCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
		{
			// The element type is kept only for AcceptsElementType, which restricts this method to
			// grids.
			_type = type;
			_context = context;
			_call = call;
			_member = member;
		}

		/// <summary>
		/// 	Gets the minimum number of arguments that the call must specify.
		/// </summary>
		public int MinParameters { get { return 1; } }

		/// <summary>
		/// 	Gets the maximum number of arguments that the call can specify.
		/// </summary>
		public int MaxParameters { get { return 2; } }

		/// <summary>
		/// 	Determines whether this compiler accepts as target of its methods a given element type.
		/// </summary>
		public bool AcceptsElementType { get { return _type == HtmlElementType.Table; } }

		/// <summary>
		/// 	Compiles the method into a compiled statement that can be collected and executed by a VirtualMachine when executing an application.
		/// </summary>
		/// <returns>
		/// 	An <see cref="ICompiledStatement">ICompiledStatement</see> that represents the methods performed in the user interface.
		/// </returns>
		public ICompiledStatement Compile()
		{
			// The row count is always present because MinParameters is 1; only the column count
			// needs the fallback.
			return new AddRows
			{
				ElementId = _member.ElementId,
				RowCount = _call.Parameters[0].CompileExpression(_context),
				ColumnCount = GetColumnCount()
			};
		}

		/// <summary>
		/// The second argument is optional. When it is absent, the literal -1 is passed as the
		/// column count, so the runtime statement receives a value it can tell apart from any real
		/// count, since a count is never negative.
		/// </summary>
		private ICompiledExpression GetColumnCount()
		{
			return _call.Parameters.Count >= 2 ? _call.Parameters[1].CompileExpression(_context) : new CompiledLiteral(-1);
		}
	}
}
