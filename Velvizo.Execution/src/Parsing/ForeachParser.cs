/*
 * Parses a foreach statement. After the keyword, a variable name and in, the token that follows
 * decides the form. An operand identifier starts the table form, with optional where, offset and
 * limit clauses before the body. An array identifier starts the array form, whose source must
 * parse to a function call. Both helpers read earlier tokens by negative offsets, so they must run
 * right after in has been consumed.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for recognizing <code>foreach</code> statements.
	/// </summary>
	internal sealed class ForeachParser
	{
		/// <summary>
		/// The token reader being used.
		/// </summary>
		private readonly TokenReader _reader;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ForeachParser(TokenReader reader)
		{
			_reader = reader;
		}

		public IStatement Match()
		{
			bool error = false;

			// Consumes the leading token whatever its type.
			ParseTools.ParseAny(_reader, ref error);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, Messages.E7088ExpectingVariableName, out string name);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenIn, Messages.E8011ExpectingIn);

			// Stops before the lookahead and branching when the header did not parse.
			if (error)
				return null;

			IToken nextVariable = _reader.GetToken(0);

			if (nextVariable.TokenType == TokenTypes.TokenOperandIdentifier)
				return ParseTableForeach(name, ref error);
			else if (nextVariable.TokenType == TokenTypes.TokenArrayIdentifier)
				return ParseArrayForeach(name, ref error);
			else
			{
				// The statement is dropped and the error is reported at that token, but error
				// itself is not set on this path.
				_reader.Errors.Add(nextVariable, Messages.E8010ForMustHaveTableOrArray);
				return null;
			}
		}

		private IStatement ParseTableForeach(string name, ref bool error)
		{
			// For foreach x in t, offset -3 is the foreach keyword, -2 is x and 0 is t, so
			// FirstToken is the keyword and TokenVariable is the variable name.
			IToken nameToken = _reader.GetToken(-3);
			IToken variableToken = _reader.GetToken(-2);
			IToken tableToken = _reader.GetToken(0);

			// tableToken was captured before this call, so it points at the table name rather than
			// at the token after it.
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, Messages.E7004ExpectingTableName, out string tableName);

			ForeachTable statement = new ForeachTable
			{
				VariableName = name,
				TableIdentifier = tableName,
				FirstToken = nameToken,
				TokenVariable = variableToken,
				TokenTable = tableToken
			};

			// Conditions.
			if (!error && _reader.GetToken(0).TokenType == TokenTypes.TokenWhere)
			{
				// Reached only when nothing failed so far. The where, offset and limit checks run
				// in that order, so each clause is only recognized when it follows the ones
				// checked before it.
				ConditionsParser parser = new ConditionsParser(_reader);
				statement.Conditions = parser.Match(ref error);
			}

			// Offset.
			if (!error && _reader.GetToken(0).TokenType == TokenTypes.TokenOffset)
			{
				// Skips the offset keyword so that the expression starts at its value; the limit
				// branch does the same.
				_reader.Advance();
				ParseTools.ParseExpression(_reader, ref error, out IExpression expression);
				statement.Offset = expression;
			}

			// Limit.
			if (!error && _reader.GetToken(0).TokenType == TokenTypes.TokenLimit)
			{
				_reader.Advance();
				ParseTools.ParseExpression(_reader, ref error, out IExpression expression);
				statement.Limit = expression;
			}

			// Body
			statement.MainBody = BlockParser.Parse(_reader, ref error);

			// Returned even when error is set, unlike the array form, which returns null.
			return statement;
		}

		private IStatement ParseArrayForeach(string name, ref bool error)
		{
			// statement is null if the clause failed; the body is still parsed before error is
			// checked, and null is returned before statement.Body is assigned.
			ForeachArray statement = ParseArrayClause(name, ref error);

			IBlock body = BlockParser.Parse(_reader, ref error);

			if (error)
				return null;

			statement.Body = body;

			return statement;
		}

		private ForeachArray ParseArrayClause(string name, ref bool error)
		{
			IToken nameToken = _reader.GetToken(-3);
			IToken variableToken = _reader.GetToken(-2);
			IToken arrayToken = _reader.GetToken(0);

			// The whole expression is parsed first and only then accepted if the resulting node is
			// a FunctionCall.
			ParseTools.ParseExpression(_reader, ref error, out IExpression expression);

			if (error)
				return null;

			if (expression is FunctionCall functionCall)
				return new ForeachArray
				{
					VariableName = name,
					ArrayExpression = functionCall,
					FirstToken = nameToken,
					FirstTokenArray = arrayToken,
					VariableToken = variableToken
				};
			else
			{
				_reader.Errors.Add(arrayToken, Messages.E8009FunctionNameCall);
				// Unlike the unknown-source case in Match, this path sets error, which makes
				// ParseArrayForeach discard its result.
				error = true;
				return null;
			}
		}
	}
}
