/*
 * Parses a merge statement of the form keyword, array, '=', array, ';' into a MergeStatement whose
 * two sides are function-call nodes. Match steps through the parts in order and threads one error
 * flag through them, so after the first failure no later step adds a message. It returns null if
 * anything failed. ParseArrayOrIdentifier is shared with the prune parser: a bare identifier
 * becomes an array reference, and anything else must parse as an expression that is a function
 * call.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Merges sets of data between arrays
	/// </summary>
	internal sealed class MergeParser
	{
		private readonly TokenReader _reader;

		public MergeParser(TokenReader reader)
		{
			_reader = reader;
		}

		public IStatement Match()
		{
			var error = false;
			var firstToken = _reader.GetToken(0);

			// Skips the statement keyword, which is kept as firstToken to mark the statement's
			// position.
			_reader.Advance();

			// parse left side array
			var left = ParseArrayOrIdentifier(_reader, ref error);

			// parse '='
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenAssign, "Assignment operator '=' expected");

			// parse right side array
			var right = ParseArrayOrIdentifier(_reader, ref error);

			// parse ';'
			ParseTools.ParseSemicolon(_reader, ref error);

			if (error)
			{
				return null;
			}

			return new MergeStatement {FirstToken = firstToken, LeftSide = left, RightSide = right};
		}

		public static FunctionCall ParseArrayOrIdentifier(TokenReader reader, ref bool error)
		{
			FunctionCall fnc;
			var orgToken = reader.GetToken(0);

			if (reader.GetToken(0).TokenType == TokenTypes.TokenOperandIdentifier)
			{
				// A plain identifier becomes a FunctionCall flagged IsArray, so callers get one
				// node type whether the array is named or computed.
				fnc = new FunctionCall(orgToken) {IsArray = true};
				reader.Advance();
			}
			else
			{
				ParseArrayExpression(reader, ref error, out fnc);
			}

			return fnc;
		}

		public static void ParseArrayExpression(TokenReader reader, ref bool error, out FunctionCall arrayExpression)
		{
			if (error)
			{
				arrayExpression = null;
				return;
			}

			var first = reader.GetToken(0);
			ParseTools.ParseExpression(reader, ref error, out var expression);

			if (expression is FunctionCall exp)
			{
				arrayExpression = exp;
				return;
			}

			// An expression that is not a function call is rejected with a message at its first
			// token.
			if (!error)
				reader.Errors.Add(first, "Expected array, got expression.");
			error = true;
			arrayExpression = null;
		}
	}
}
