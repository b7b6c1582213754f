/*
 * Recognizes a parameters declaration by its leading keyword and reads it as a parenthesized,
 * comma-separated list of identifier tokens ending in a semicolon. TryParse checks the keyword
 * with Match and only then calls Parse to consume tokens. The list loop stops at the first token
 * that does not continue the list and leaves that token for the close-parenthesis check.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Declares;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for <code>parameters</code> declaration in flow files.
	/// </summary>
	internal sealed class FormParametersParser
	{
		/// <summary>
		/// The token reader used.
		/// </summary>
		private readonly TokenReader _reader;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FormParametersParser(TokenReader reader)
		{
			_reader = reader;
		}

		public bool TryParse(out FormParameters parameters)
		{
			bool result = Match();

			// parameters is null exactly when false is returned.
			parameters = result ? Parse() : null;

			return result;
		}

		public bool Match()
		{
			return _reader.GetToken(0).TokenType == TokenTypes.TokenParameters;
		}

		private FormParameters Parse()
		{
			bool error = false;

			// Consumes the keyword that Match already checked.
			ParseTools.ParseAny(_reader, ref error);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOpenParenthesis, Messages.E7002ExpectingOpenParenthesis);
			// ParseParameters takes no error flag, so a malformed list shows up as a missing close
			// parenthesis at the next step.
			FormParameters parameters = ParseParameters();
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenCloseParenthesis, Messages.E7003ExpectingCloseParenthesis);
			ParseTools.ParseSemicolon(_reader, ref error);

			// After any failure the rest of the statement or line is skipped, but the partly
			// filled parameters are still returned.
			if (error)
				_reader.SkipStatementOrLine();

			return parameters;
		}

		private FormParameters ParseParameters()
		{
			FormParameters parameters = new FormParameters();
			bool first = true;

			// For (a, b) the loop adds a, then b, and stops at the close parenthesis; for () it
			// adds nothing.
			while (MatchNextParameter(ref first, out IToken parameter))
				parameters.Values.Add(parameter);

			return parameters;
		}

		/// <summary>
		/// The first identifier needs no comma. Later ones need a comma followed by an identifier,
		/// checked with two-token lookahead so that a trailing comma is left unconsumed.
		/// </summary>
		private bool MatchNextParameter(ref bool first, out IToken parameter)
		{
			// If we are not the first one, we need a comma.
			if (first)
			{
				// parameter is assigned even when the token is not an identifier, so a false
				// return does not imply that parameter is null.
				parameter = _reader.GetToken(0);

				if (parameter.TokenType == TokenTypes.TokenOperandIdentifier)
				{
					_reader.Advance();
					first = false;
					return true;
				}
				else
					return false;
			}
			else if (_reader.GetToken(0).TokenType == TokenTypes.TokenComma)
			{
				if (_reader.GetToken(1).TokenType == TokenTypes.TokenOperandIdentifier)
				{
					parameter = _reader.GetToken(1);
					// Consumes the comma and the identifier together.
					_reader.Advance(2);
					return true;
				}
				else
				{
					parameter = null;
					return false;
				}
			}
			else
			{
				parameter = null;
				return false;
			}
		}
	}
}
