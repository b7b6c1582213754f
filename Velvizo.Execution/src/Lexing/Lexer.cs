/*
 * Produces tokens on demand: it skips comments and whitespace, then tries the Vocabulary's
 * numeric, string, symbol and word readers in that order, and the first reader that succeeds
 * supplies the token.
 */
namespace Velvizo.Execution.Lexing
{
	public sealed class Lexer
	{
		private readonly Vocabulary _lang;
		private readonly TextReader _reader;
		public Lexer(string source,Vocabulary lang)
		{
			_reader=new TextReader(source);
			_lang=lang;
		}

		public IToken NextToken()
		{
			_lang.SkipCommentsAndWhitespace(_reader);
			if(_reader.EOF()) return _reader.CreateToken(TokenTypes.TokenEOF);
			if(_lang.TryReadNumericLiteral(_reader,out var response)) return response;
			if(_lang.TryReadStringLiteral(_reader,out response)) return response;
			if(_lang.TryReadSymbol(_reader,out response)) return response;
			if(_lang.TryReadWord(_reader,out response)) return response;
			// No reader matched, so one character is consumed to guarantee progress and is emitted
			// as an unexpected token.
			_reader.Advance();
			return _reader.CreateToken(TokenTypes.TokenUnexpected);
		}
	}
}
