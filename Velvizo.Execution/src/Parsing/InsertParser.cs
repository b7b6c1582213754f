/*
 * Parses an insert statement: the leading keyword, a table through TableParser, field values
 * through FieldValuesParser and a closing semicolon, all sharing one error flag.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Statements;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for INSERT statements.
	/// </summary>
	internal sealed class InsertParser
	{
		/// <summary>
		/// The token reader being used.
		/// </summary>
		private readonly TokenReader _reader;

		/// <summary>
		/// Constructor.
		/// </summary>
		public InsertParser(TokenReader reader)
		{
			_reader = reader;
		}

		public SyntaxTree.Interfaces.IStatement Match()
		{
			// The leading token is kept as FirstToken and skipped without a type check.
			IToken firstToken = _reader.GetToken(0);
			_reader.Advance();
			bool error = false;

			TableParser tableParser = new TableParser(_reader);
			FieldValuesParser valuesParser = new FieldValuesParser(_reader);

			// The initializers run in source order, so the table is read before the values, and
			// LastToken is whatever is current after the values, before the semicolon.
			InsertStatement insertStatement = new InsertStatement
			{
				Table = tableParser.Match(ref error),
				FirstToken = firstToken,
				Values = valuesParser.Match(ref error),
				LastToken = _reader.GetToken(0)
			};

			// The statement is returned whether or not error was set.
			ParseTools.ParseSemicolon(_reader, ref error);

			return insertStatement;
		}
	}
}
