/*
 * Lexed token with its type, text and source position, plus flags that expression parsing and
 * colouring read; line, column, text and the operand and operator flags can be changed after
 * creation.
 */
namespace Velvizo.Execution.Lexing
{
	public interface IToken
	{
		int CharIndex { get; }
		string Text { get; set; }
		TokenTypes TokenType { get; }
		int Line { get; set; }
		int Column { get; set; }
		bool IsExpressionToken { get; }
		bool IsOperand { get; set; }  
		bool IsOperator { get; set; } 
		bool CanStartExpression { get; }
		TokenColorType ColorType { get; }
	}
}
