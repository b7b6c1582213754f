/*
 * Parses a Navigate call made of the keyword, '(', a first parameter, any further comma-separated
 * expressions, ')' and ';'. Every parameter goes onto a Navigation node in source order. The node
 * is returned even when parsing failed, and errors are only recorded in the reader's error list.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Navigate to a program or sub-program
	/// </summary>
	internal sealed class NavigateParser
	{
		private readonly TokenReader _reader;

		public NavigateParser(TokenReader reader)
		{
			_reader = reader;
		}

		public IStatement Match()
		{
			var error = false;
			var navigation = new Navigation(_reader.GetToken(0));
			ParseTools.ParseAny(_reader, ref error);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOpenParenthesis, "'(' expected");
			var first = _reader.GetToken(0);

			// The first parameter may be a bare identifier, kept as a SingleIdentifier, or any
			// token that can start an expression; later parameters must be expressions.
			if (first.TokenType == TokenTypes.TokenOperandIdentifier)
			{
				ParseTools.ParseAny(_reader, ref error);
				navigation.Parameters.Add(new SingleIdentifier(first));
			}
			else if (first.CanStartExpression)
			{
				ParseTools.ParseExpression(_reader, ref error, out var firstExpression);
				navigation.Parameters.Add(firstExpression);
			}
			else
			{
				_reader.Errors.Add(first, "Expression or identifier expected as first parameter to 'Navigate'");
			}

			ParseOptionalParameters(navigation, ref error);

			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenCloseParenthesis, "')' expected");
			ParseTools.ParseSemicolon(_reader, ref error);
			return navigation;
		}

		private void ParseOptionalParameters(Navigation statement, ref bool error)
		{
			// Each comma is consumed before its expression, so for "Navigate(a, b, c);" this loop
			// adds b and c after a.
			while (_reader.GetToken(0).TokenType == TokenTypes.TokenComma)
			{
				_reader.Advance();
				ParseTools.ParseExpression(_reader, ref error, out var formName);
				statement.Parameters.Add(formName);
			}
		}
	}
}
