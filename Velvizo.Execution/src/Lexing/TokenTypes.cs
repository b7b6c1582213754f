/*
 * Lists the token kinds: keywords, punctuation, arithmetic, comparison and assignment operators,
 * identifiers, literals, newlines and comments.
 */
namespace Velvizo.Execution.Lexing
{
	public enum TokenTypes
	{
		/// <summary>
		/// Members are numbered implicitly from zero, so TokenNone is 0 and TokenConst is 4;
		/// inserting a member anywhere shifts the value of every member after it.
		/// </summary>
		TokenNone,
		TokenUnexpected,
		TokenDebug,
		TokenEOF,
		TokenConst,
		TokenPublic,
		TokenFunction,
		TokenProcedure,
		TokenTrue,
		TokenFalse,
		TokenOpenParenthesis, // (
		TokenCloseParenthesis, // )
		TokenOpenArray, // [
		TokenCloseArray, // ]
		TokenComma,
		TokenRef, // ref @
		TokenOut, // out @
		TokenOpenBlock, // {
		TokenCloseBlock, // }
		TokenVar,
		TokenIf,
		TokenElse,
		TokenSwitch,
		TokenCase,
		TokenDefault,
		TokenWhile,
		TokenFor,

		/// <summary>
		/// Plus and minus each have three members, one for a sign whose role is unresolved and one
		/// each for unary and binary use, so their roles can be told apart. TokenPlusUnresolved is
		/// 27.
		/// </summary>
		TokenPlusUnresolved,
		TokenPlusUnary,
		TokenPlusBinary,
		TokenMinusUnresolved,
		TokenMinusUnary,
		TokenMinusBinary,
		TokenDivide,
		TokenMultiply,
		TokenModulus, 
		TokenAnd,
		TokenOr, 
		TokenNot, // !
		TokenConcatenate, // &
		TokenSemicolon,
		TokenIdentifier,
		TokenOperandIdentifier, // @var
		/// <summary>
		/// Identifiers are split by how they are used: function without parameters, function with
		/// parameters, and array, alongside the plain and operand forms above.
		/// </summary>
		TokenFunctionNoParameters,
		TokenFunctionParameters,
		TokenArrayIdentifier,
		TokenLiteralNumber,
		TokenLiteralString,
		TokenReturn,
		TokenBreak,

		/// <summary>
		/// Comparison operators start at 50 with TokenLessThan.
		/// </summary>
		TokenLessThan,
		TokenLessEqual,
		TokenEqualTo,
		TokenMoreEqual, 
		TokenMoreThan, 
		TokenDifferent, // <>
		TokenLike, // ~

		/// <summary>
		/// Each compound assignment has its own member rather than being TokenAssign plus an
		/// operator; TokenAssign is 57.
		/// </summary>
		TokenAssign, // :=
		TokenAssignPlus, // +=
		TokenAssignMinus, // -=
		TokenAssignProduct, // *=
		TokenAssignDivision, // /=
		TokenAssignModulus, // %=
		TokenAssignConcatenate, // &=
		TokenIncrement, // ^
		TokenDecrement, // ~
		TokenInsert, // +
		TokenDelete, // -
		TokenWhere,		
		TokenForeach,		
		TokenOrder,		
		TokenServerlock,		
		TokenFail,		
		TokenIn,		
		TokenDesc,		
		TokenSkip,		
		TokenMerge,		
		TokenPrune,
		TokenTransaction,
		TokenUpdate,
		TokenNull,
		TokenEvent,
		TokenParameters,
		TokenOffset,
		TokenLimit,
		TokenLink,
		TokenNavigate,
		TokenWebservice,
		/// <summary>
		/// Newline and comment tokens come last, at 88 and 89.
		/// </summary>
		TokenNewLine,
		TokenComment
	}
}
