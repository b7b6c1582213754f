/*
 * Parses an update statement as keyword, table, field values, conditions and semicolon, with one
 * error flag shared by the sub-parsers; the statement is returned whatever that flag ends as.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	internal sealed class UpdateParser
	{
		private readonly TokenReader _reader;
		public UpdateParser(TokenReader reader)
		{
			_reader=reader;
		}
		public UpdateStatement Match()
		{
			var firstToken=_reader.GetToken(0);
			_reader.Advance();
			bool error=false;
			var tableParser=new TableParser(_reader);
			var valuesParser=new FieldValuesParser(_reader);
			var whereParser=new ConditionsParser(_reader);
			var statement=new UpdateStatement();
			statement.FirstToken=firstToken;
			statement.Table=tableParser.Match(ref error);
			statement.Values=valuesParser.Match(ref error);
			statement.Conditions=whereParser.Match(ref error);
			// LastToken is read before the semicolon is consumed, so when a semicolon is present
			// it is that semicolon.
			statement.LastToken=_reader.GetToken(0);
			ParseTools.ParseSemicolon(_reader,ref error);
			return statement;
		}
	}
}
