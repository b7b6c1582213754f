/*
 * Parses a for statement in a fixed order: the for keyword, an open parenthesis, an initializing
 * assignment, the continue condition, a semicolon, an advancing assignment, a close parenthesis
 * and a body block. It packs the parts into a ForStatement.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for <code>for</code> statements.
	/// </summary>
	internal sealed class ForParser
	{
		/// <summary>
		/// The token reader being used.
		/// </summary>
		private readonly TokenReader _reader;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ForParser(TokenReader reader)
		{
			_reader = reader;
		}

		public IStatement Match()
		{
			bool error = false;
			// Captured before anything is consumed, so the statement keeps the position of the for
			// keyword.
			IToken firstToken = _reader.GetToken(0);

			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenFor, Messages.E8005ExpectingForWord);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOpenParenthesis, Messages.E7002ExpectingOpenParenthesis);
			AssignmentParser assignmentParser = new AssignmentParser(_reader);
			// No semicolon is read between the initializer and the condition, so
			// assignmentParser.Match has to consume it itself.
			IStatement counter_initialize = assignmentParser.Match();
			ParseTools.ParseExpression(_reader, ref error, out IExpression continue_condition);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenSemicolon, Messages.E8007ExpectingSemicolon);
			// The close parenthesis, not a semicolon, follows the advance step, which is why the
			// same parser is called through MatchWithoutSemicolon here.
			IStatement counter_advance = assignmentParser.MatchWithoutSemicolon();
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenCloseParenthesis, Messages.E7003ExpectingCloseParenthesis);
			IBlock body = BlockParser.Parse(_reader, ref error);

			// error is not checked here, so a statement is returned even after a syntax error was
			// reported.
			return new ForStatement
			{
				CounterInitialize = counter_initialize,
				ContinueCondition = continue_condition,
				CounterAdvance = counter_advance,
				Body = body,
				FirstToken = firstToken
			};
		}
	}
}
