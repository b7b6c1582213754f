using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using e = Velvizo.Extensibility.Operation;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compilador de la llamada a SetCellSelect.
	/// </summary>
	internal sealed class SetCellSelectCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// Constructor del compilador para la llamada a la función predefinida.
		/// </summary>
		public SetCellSelectCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
		}

		/// <summary>
		/// Indica la cantidad mínima de parámetros para la llamada.
		/// </summary>
		public int MinParameters => 2;

		/// <summary>
		/// Indica la cantidad máxima de parámetros para la llamada.
		/// </summary>
		public int MaxParameters => 2;

		/// <summary>
		/// Indica si se acepta un determinado tipo de elemento HTML.
		/// </summary>
		public bool AcceptsElementType => _type == HtmlElementType.Table;

		/// <summary>
		/// Compila la instrucción. 
		/// </summary>
		public d.Statements.ICompiledStatement Compile()
		{
			// Select cells reuse the generic SetCellElement statement, with the tag fixed to a
			// literal instead of taken from a call argument.
			var select = new d.Methods.SetCellElement();

			select.ElementId = _member.ElementId;
			// Only row and column come from the call, which is why exactly two parameters are
			// accepted.
			select.RowIndex = _call.Parameters[0].CompileExpression(_context);
			select.ColIndex = _call.Parameters[1].CompileExpression(_context);
			// The tag name is a compile-time literal, so the script cannot choose a different
			// element through this call.
			select.TagName = new CompiledLiteral(e.InfoTag.Select);

			return select;
		}
	}
}
