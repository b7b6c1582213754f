using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compilador para SetRowAttribute
	/// </summary>
	internal sealed class SetRowAttributeCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;

		/// <summary>
		/// Constructor del compilador para la llamada a la función predefinida.
		/// </summary>
		public SetRowAttributeCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member)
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
			// Three positional arguments are required and read without bounds checks; the
			// parameter-count validation must run first.
			var set = new d.Methods.SetRowAttribute();

			set.ElementId = _member.ElementId;
			// Argument order is row index, attribute name, value. The attribute name is an
			// expression, so it is not validated at compile time.
			set.RowIndex = _call.Parameters[0].CompileExpression(_context);
			set.Attribute = _call.Parameters[1].CompileExpression(_context);
			set.Value = _call.Parameters[2].CompileExpression(_context);

			return set;
		}
	}
}
