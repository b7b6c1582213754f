/*
 * Parses a transaction statement: records the first token, consumes it without checking its type,
 * then parses a block, and returns null if any step set the error flag.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	internal sealed class TransactionParser
	{
		private readonly TokenReader _reader;
		public TransactionParser(TokenReader reader)
		{
			_reader=reader;
		}

		public TransactionStatement Match()
		{
			bool error=false;
			IToken firstToken=_reader.GetToken(0);
			ParseTools.ParseAny(_reader,ref error);
			var mainBlock=BlockParser.Parse(_reader,ref error);
			if(error) return null;
			return new TransactionStatement {
				MainBlock=mainBlock,
				FirstToken=firstToken,
			};
		}
	}
}
