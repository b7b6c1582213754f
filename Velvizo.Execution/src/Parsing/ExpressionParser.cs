/*
 * Parses one expression at the reader's current token. IsMatch checks whether that token can start
 * an expression. Match converts the following tokens to postfix with PostfixConverter and builds
 * the tree with ExpressionCalculator. A null tree sets errorFound, and Match records "Invalid
 * expression" at the first token. An already set flag makes Match return null without reading.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;


namespace Velvizo.Execution.Parsing
{

	/// <summary>
	/// This class implements expresion parsing using shunting yard to transform
	/// input expressions, to a calculator machine that parses postfix expressions
	/// to build expression trees.
	/// </summary>
	internal sealed class ExpressionParser
	{

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryMatch(TokenReader reader, ref bool errorFound, out IExpression expression)
		{
			if (IsMatch(reader))
			{
				// True only means an expression started here; callers must also check errorFound.
				expression = Match(reader, ref errorFound);
				return true;
			}

			expression = null;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsMatch(TokenReader reader)
		{
			var token = reader.GetToken(0);
			return token.CanStartExpression;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static IExpression Match(TokenReader reader, ref bool errorFound)
		{
			if (errorFound) return null;

			// The first token is captured before conversion advances the reader, so the error
			// points at the start of the expression.
			var first = reader.GetToken(0);
			var postfixParser = new PostfixConverter(reader);
			var expression = ParsePostfix(postfixParser.GetPostfix(), ref errorFound);
			if (errorFound)
				reader.Errors.Add(first, "Invalid expression");
			return expression;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IExpression ParsePostfix(List<IToken> postfix, ref bool errorFound)
		{
			IExpression result = null;
			if (!errorFound)
			{
				var calc = new ExpressionCalculator(postfix);
				result = calc.Calculate();
				errorFound = result == null;
			}
			return result;
		}
	}

}
