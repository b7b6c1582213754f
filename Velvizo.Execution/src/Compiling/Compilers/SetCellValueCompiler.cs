using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compilador de la llamada a SetCellValue.
	/// </summary>
	internal sealed class SetCellValueCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// Constructor del compilador para la llamada a la función predefinida.
		/// </summary>
		public SetCellValueCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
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
			// Callers must have validated the exact count of three parameters first, since
			// Parameters[2] is read unconditionally.
			var set = new d.Methods.SetCellValue();

			set.ElementId = _member.ElementId;
			// Argument order is row, column, value. Swapping the first two compiles without error
			// but targets the transposed cell.
			set.RowIndex = _call.Parameters[0].CompileExpression(_context);
			set.ColIndex = _call.Parameters[1].CompileExpression(_context);
			set.Value = _call.Parameters[2].CompileExpression(_context);

			return set;
		}
	}
}
