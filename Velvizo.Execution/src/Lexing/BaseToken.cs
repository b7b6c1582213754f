/*
 * Mutable token record that TokenFactory fills in; its four flags classify the token for
 * expression parsing, and ToString gives the bare type name, or "type:text" when text is
 * non-empty.
 */
using System;

namespace Velvizo.Execution.Lexing
{
	internal sealed class BaseToken : IToken
	{
		public int CharIndex { get; set; }
		public string Text { get; set; }
		public TokenTypes TokenType { get; set; }
		public int Line { get; set; }
		public int Column { get; set; }
		public TokenColorType ColorType { get; set; }
		public bool CanStartExpression { get; set; }
		public bool IsExpressionToken { get; set; }
		public bool IsOperand { get; set; }
		public bool IsOperator { get; set; }

		public override String ToString()
		{
			return String.IsNullOrEmpty(Text) ? TokenType.ToString() : TokenType.ToString()+":"+Text;
		}
	}
}
