/*
 * Builds tokens from a type, start index, text and position, giving each one of three shapes:
 * operator, operand or regular. The switch picks the shape, whether the token may begin an
 * expression, and its colour category for highlighting. Types not listed become regular tokens
 * with plain-text colour. RefineToken rebuilds a token under a new type, so flags and colour
 * follow the new type while text and position stay the same.
 */
namespace Velvizo.Execution.Lexing
{
	public sealed class TokenFactory
	{
		public IToken CreateToken(TokenTypes type,int charIndex,string text,int line,int column)
		{
			// For example, TokenMinusUnary is an operator that can start an expression, while
			// TokenMinusBinary and TokenMinusUnresolved are operators that cannot; a type only
			// gets operator or operand flags by being listed here.
			return type switch {
				// Operators
				TokenTypes.TokenNot => CreateOperator(type,charIndex,text,line,column,true,TokenColorType.Keywords),
				
				TokenTypes.TokenNone or
				TokenTypes.TokenRef or
				TokenTypes.TokenOut or
				TokenTypes.TokenAnd or
				TokenTypes.TokenOr 
					=> CreateOperator(type,charIndex,text,line,column,false,TokenColorType.Keywords),
				
				TokenTypes.TokenOpenParenthesis or
				TokenTypes.TokenPlusUnary or
				TokenTypes.TokenMinusUnary or
				TokenTypes.TokenFunctionParameters or
				TokenTypes.TokenArrayIdentifier
					=> CreateOperator(type,charIndex,text,line,column,true,TokenColorType.RegularText),
				
				TokenTypes.TokenLink => CreateOperator(type,charIndex,text,line,column,true,TokenColorType.Keywords),
				
				TokenTypes.TokenCloseParenthesis or
				TokenTypes.TokenOpenArray or
				TokenTypes.TokenCloseArray or
				TokenTypes.TokenComma or
				TokenTypes.TokenPlusUnresolved or
				TokenTypes.TokenPlusBinary or
				TokenTypes.TokenMinusUnresolved or
				TokenTypes.TokenMinusBinary or
				TokenTypes.TokenDivide or
				TokenTypes.TokenMultiply or
				TokenTypes.TokenModulus or
				TokenTypes.TokenConcatenate or
				TokenTypes.TokenLessThan or
				TokenTypes.TokenLessEqual or
				TokenTypes.TokenEqualTo or
				TokenTypes.TokenMoreEqual or
				TokenTypes.TokenMoreThan or
				TokenTypes.TokenDifferent
					=> CreateOperator(type,charIndex,text,line,column,false,TokenColorType.RegularText),
				
				// Operand
				TokenTypes.TokenLiteralNumber
					=> CreateOperand(type,charIndex,text,line,column,true,TokenColorType.LiteralNumbers),
				TokenTypes.TokenIdentifier or
				TokenTypes.TokenOperandIdentifier or
				TokenTypes.TokenFunctionNoParameters
					=> CreateOperand(type,charIndex,text,line,column,true,TokenColorType.Identifiers),
				TokenTypes.TokenLiteralString
					=> CreateOperand(type,charIndex,text,line,column,true,TokenColorType.LiteralStrings),
				TokenTypes.TokenTrue or
				TokenTypes.TokenFalse or
				TokenTypes.TokenNull
					=> CreateOperand(type,charIndex,text,line,column,true,TokenColorType.Keywords),
				
				// Regular
				TokenTypes.TokenDebug or
				TokenTypes.TokenConst or
				TokenTypes.TokenPublic or
				TokenTypes.TokenFunction or
				TokenTypes.TokenProcedure or
				TokenTypes.TokenVar or
				TokenTypes.TokenIf or
				TokenTypes.TokenElse or
				TokenTypes.TokenSwitch or
				TokenTypes.TokenCase or
				TokenTypes.TokenDefault or
				TokenTypes.TokenWhile or
				TokenTypes.TokenFor or
				TokenTypes.TokenReturn or
				TokenTypes.TokenBreak or
				TokenTypes.TokenLike or
				TokenTypes.TokenInsert or
				TokenTypes.TokenDelete or
				TokenTypes.TokenWhere or
				TokenTypes.TokenForeach or
				TokenTypes.TokenServerlock or
				TokenTypes.TokenFail or
				TokenTypes.TokenIn or
				TokenTypes.TokenDesc or
				TokenTypes.TokenSkip or
				TokenTypes.TokenMerge or
				TokenTypes.TokenTransaction or
				TokenTypes.TokenUpdate or
				TokenTypes.TokenEvent or
				TokenTypes.TokenParameters or
				TokenTypes.TokenOffset or
				TokenTypes.TokenLimit or
				TokenTypes.TokenNavigate or
				TokenTypes.TokenWebservice
					=> CreateRegular(type,charIndex,text,line,column,TokenColorType.Keywords),
				_ => CreateRegular(type,charIndex,text,line,column,TokenColorType.RegularText),
			};
		}

		/// <summary>
		/// Regular tokens have all four expression flags set to false, and only their colour
		/// varies.
		/// </summary>
		private IToken CreateRegular(
			TokenTypes type,int charIndex,string text,int line,int column,
			TokenColorType colorType
		)
		{
			return new BaseToken {
				TokenType=type,
				CharIndex=charIndex,
				Text=text,
				Line=line,
				Column=column,
				IsOperand=false,
				IsOperator=false,
				IsExpressionToken=false,
				CanStartExpression=false,
				ColorType=colorType
			};
		}

		/// <summary>
		/// Operands always set IsOperand and IsExpressionToken; every operand arm in the switch
		/// passes true for canStartExpression.
		/// </summary>
		private IToken CreateOperand(
			TokenTypes type,int charIndex,string text,int line,int column,
			bool canStartExpression,TokenColorType colorType
		)
		{
			return new BaseToken {
				TokenType=type,
				CharIndex=charIndex,
				Text=text,
				Line=line,
				Column=column,
				IsOperand=true,
				IsOperator=false,
				IsExpressionToken=true,
				CanStartExpression=canStartExpression,
				ColorType=colorType
			};
		}

		/// <summary>
		/// Operators always set IsOperator and IsExpressionToken, and the caller supplies the rest:
		/// an opening parenthesis or unary minus can start an expression, while a closing
		/// parenthesis or binary minus cannot.
		/// </summary>
		private IToken CreateOperator(
			TokenTypes type,int charIndex,string text,int line,int column,
			bool canStartExpression,TokenColorType colorType
		)
		{
			return new BaseToken {
				TokenType=type,
				CharIndex=charIndex,
				Text=text,
				Line=line,
				Column=column,
				IsOperand=false,
				IsOperator=true,
				IsExpressionToken=true,
				CanStartExpression=canStartExpression,
				ColorType=colorType
			};
		}

		/// <summary>
		/// Keeps the original CharIndex, Text, Line and Column but recomputes flags and colour from
		/// newType; refining TokenMinusUnresolved to TokenMinusUnary flips CanStartExpression from
		/// false to true. A new object is returned.
		/// </summary>
		public IToken RefineToken(IToken token,TokenTypes newType)
		{
			return CreateToken(
				newType,token.CharIndex,token.Text,token.Line,token.Column
			);
		}
	}
}
