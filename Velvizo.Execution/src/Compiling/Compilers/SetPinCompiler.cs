using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compilador para SetPin
	/// </summary>
	internal sealed class SetPinCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// Constructor del compilador para la llamada a la función predefinida.
		/// </summary>
		public SetPinCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
		}

		/// <summary>
		/// Indica la cantidad mínima de parámetros para la llamada.
		/// </summary>
		public int MinParameters => 4;

		/// <summary>
		/// Indica la cantidad máxima de parámetros para la llamada.
		/// </summary>
		public int MaxParameters => 4;

		/// <summary>
		/// Indica si se acepta un determinado tipo de elemento HTML.
		/// </summary>
		public bool AcceptsElementType => _type == HtmlElementType.Table;

		/// <summary>
		/// Compila la instrucción. 
		/// </summary>
		public d.Statements.ICompiledStatement Compile()
		{
			// Exactly four parameters are read by position, so the call site must enforce the 4..4
			// range before Compile.
			var set = new d.Methods.SetPin();

			set.ElementId = _member.ElementId;
			// Argument order is row, column, pin name, value. All four are compiled as expressions
			// and evaluated at runtime.
			set.Row = _call.Parameters[0].CompileExpression(_context);
			set.Col = _call.Parameters[1].CompileExpression(_context);
			set.Name = _call.Parameters[2].CompileExpression(_context);
			set.Value = _call.Parameters[3].CompileExpression(_context);

			return set;
		}
	}
}
