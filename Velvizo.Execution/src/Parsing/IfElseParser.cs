using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for IF-ELSE rules in flow files.
	/// </summary>
	internal sealed class IfElseParser
	{
		/// <summary>
		/// The token reader being used.
		/// </summary>
		private readonly TokenReader _reader;

		/// <summary>
		/// Constructor.
		/// </summary>
		public IfElseParser(TokenReader reader)
		{
			_reader = reader;
		}

		/// <summary>
		/// Parses one if, any number of "else if" branches and at most one final else. Stops at the
		/// first error and returns what has been built so far.
		/// </summary>
		public IStatement Match()
		{
			bool error = false;

			IfElseStatement statement = ParseIf(ref error);

			while (!error && ElseIfNext())
				ParseElseIf(statement, ref error);

			if (!error && ElseNext())
				ParseElse(statement, ref error);

			return statement;
		}

		private IfElseStatement ParseIf(ref bool errorFound)
		{
			IToken first_token = _reader.GetToken(0);

			// If.
			ParseTools.ParseType(_reader, ref errorFound, TokenTypes.TokenIf, Messages.E8004ExpectingIfWord);

			// Conditional Expression.
			if (!ParseTools.ParseExpression(_reader, ref errorFound, out IExpression expression))
				return null;

			// Block.
			IBlock block = BlockParser.Parse(_reader, ref errorFound);

			IfElseStatement statement = new IfElseStatement();
			statement.FirstToken = first_token;

			IfElseStatement.IfBlock ifBlock = new IfElseStatement.IfBlock
			{
				Block = block,
				Expression = expression
			};

			statement.IfBlocks.Add(ifBlock);
			return statement;
		}

		private bool ElseIfNext()
		{
			// A two-token lookahead separates "else if" from a plain else.
			return _reader.GetToken(0).TokenType == TokenTypes.TokenElse &&
				_reader.GetToken(1).TokenType == TokenTypes.TokenIf;
		}

		private bool ElseNext()
		{
			return _reader.GetToken(0).TokenType == TokenTypes.TokenElse &&
				_reader.GetToken(1).TokenType == TokenTypes.TokenOpenBlock;
		}

		/// <summary>
		/// Parses the else-if statement.
		/// </summary>
		/// <param name="statement">The if-else statement to modify.</param>
		/// <param name="errorFound">Receives <c>true</c> if there is a
		/// syntax error; otherwise <c>false</c>.</param>
		private void ParseElseIf(IfElseStatement statement, ref bool errorFound)
		{
			ParseTools.ParseType(_reader, ref errorFound, TokenTypes.TokenElse, Messages.E8012ExpectingElse);
			ParseTools.ParseType(_reader, ref errorFound, TokenTypes.TokenIf, Messages.E8004ExpectingIfWord);
			ParseTools.ParseExpression(_reader, ref errorFound, out IExpression expression);
			IBlock block = BlockParser.Parse(_reader, ref errorFound);

			// On error the branch is dropped but the statement keeps its earlier branches.
			if (!errorFound)
				statement.IfBlocks.Add(new IfElseStatement.IfBlock
				{
					Block = block,
					Expression = expression
				});
		}

		/// <summary>
		/// Parses the else statement.
		/// </summary>
		/// <param name="statement">The if-else statement to modify.</param>
		/// <param name="errorFound">Receives <c>true</c> if there is a
		/// syntax error; otherwise <c>false</c>.</param>
		private void ParseElse(IfElseStatement statement, ref bool errorFound)
		{
			ParseTools.ParseType(_reader, ref errorFound, TokenTypes.TokenElse, Messages.E8012ExpectingElse);
			IBlock block = BlockParser.Parse(_reader, ref errorFound);

			if (!errorFound)
				statement.ElseBlock = block;
		}
	}
}
