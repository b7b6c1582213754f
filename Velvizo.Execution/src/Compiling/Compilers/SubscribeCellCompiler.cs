using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Compilador de la llamada a SubscribeCell o UnsubscribeCell.
	/// </summary>
	internal sealed class SubscribeCellCompiler : IStatementCompiler, IMethodCompiler
	{
		private readonly HtmlElementType _type;
		private readonly FunctionCompileContext _context;
		private readonly FunctionCall _call;
		private readonly ElementIdentifier _member;
		private readonly string _eventName;
		private readonly bool _subscribe;

		/// <summary>
		/// Constructor del compilador para la llamada a la función predefinida.
		/// </summary>
		public SubscribeCellCompiler(HtmlElementType type, FunctionCompileContext context, FunctionCall call, ElementIdentifier member, string eventName, bool subscribe)
		{
			_type = type;
			_context = context;
			_call = call;
			_member = member;
			_eventName = eventName;
			_subscribe = subscribe;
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
			// An undeclared event is reported as an error, but the statement is still built, so
			// compilation continues.
			VerifyEventDeclared();

			var subscribe = new d.Methods.SubscribeCell();

			subscribe.ElementId = _member.ElementId;
			subscribe.EventName = _eventName;
			subscribe.RowIndex = _call.Parameters[0].CompileExpression(_context);
			subscribe.ColIndex = _call.Parameters[1].CompileExpression(_context);
			// One compiler covers both subscribe and unsubscribe. The flag set at construction
			// decides which one is emitted.
			subscribe.Subscribe = _subscribe;

			return subscribe;
		}

		/// <summary>
		/// Verifica si el nombre de evento invocado ha sido declarado.
		/// </summary>
		private void VerifyEventDeclared()
		{
			// Events are declared per element as "elementId.eventName", for example "grid1.click",
			// so this key must match that format exactly.
			var declaredEventName = _member.ElementId + "." + _eventName;

			if (!_context.ContainsEvent(declaredEventName))
			{
				var message = string.Format(Resources.UndeclaredEvent1, declaredEventName);

				// The error is attached to the call's first token, not to the event name, because
				// the event name is not a call argument.
				_context.Errors.Add(_call.FirstToken, message);
			}
		}
	}
}
