using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compilador para SetCellInput
	/// </summary>
	internal sealed class SetCellInputCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// Constructor del compilador para la llamada a la función predefinida.
		/// </summary>
		public SetCellInputCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
		}

		/// <summary>
		/// Indica la cantidad mínima de parámetros para la llamada.
		/// </summary>
		public int MinParameters => 3;

		/// <summary>
		/// Indica la cantidad máxima de parámetros para la llamada.
		/// </summary>
		public int MaxParameters => 3;

		/// <summary>
		/// Indica si se acepta un determinado tipo de elemento HTML.
		/// </summary>
		public bool AcceptsElementType => _type == HtmlElementType.Table;

		/// <summary>
		/// Compila la instrucción. 
		/// </summary>
		public d.Statements.ICompiledStatement Compile()
		{
			// Parameters are indexed without a length check; this relies on the caller enforcing
			// MinParameters and MaxParameters (both 3) before Compile runs.
			var input = new d.Methods.SetCellInput();

			input.ElementId = _member.ElementId;
			// Argument order is fixed: row, column, then input type. Each argument compiles to a
			// runtime expression, so the indices are not range-checked here.
			input.RowIndex = _call.Parameters[0].CompileExpression(_context);
			input.ColIndex = _call.Parameters[1].CompileExpression(_context);
			input.InputType = _call.Parameters[2].CompileExpression(_context);

			return input;
		}
	}
}
