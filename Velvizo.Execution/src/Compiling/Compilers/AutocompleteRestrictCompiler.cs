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
	/// 	Implements a statement compiler for an AutocompleteRestrict element expression.
	/// </summary>
	internal sealed class AutocompleteRestrictCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;
		private readonly bool _restrict;

		/// <summary>
		/// 	Creates a new instance of an AutocompleteRestrictCompiler.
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
		/// <param name="restrict">
		/// 	Whether the autocomplete values are restricted.
		/// </param>
		public AutocompleteRestrictCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member, bool restrict)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
			// The restrict flag is fixed when the compiler is constructed, not taken from the
			// call, so the same compiler class serves both the enable and the disable method.
			_restrict = restrict;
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
		public int MinParameters { get { return CompileTools.CellParameterCount(_type); } }

		/// <summary>
		/// 	Gets the maximum number of arguments that the call can specify.
		/// </summary>
		public int MaxParameters { get { return CompileTools.CellParameterCount(_type); } }

		private ICompiledStatement CompileInput()
		{
			return new AutocompleteRestrict { ElementId = _member.ElementId, Restrict = _restrict };
		}

		private ICompiledStatement CompileGrid()
		{
			// The row and column are runtime expressions, while Enable is a compile-time constant
			// copied from the restrict flag.
			return new AutocompleteRestrictGrid
			{
				ElementId = _member.ElementId,
				Row = _call.Parameters[0].CompileExpression(_context),
				Col = _call.Parameters[1].CompileExpression(_context),
				Enable = _restrict
			};
		}
	}
}
