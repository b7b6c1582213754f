/*
 * Parses a prune statement made of the keyword, one array or identifier read through
 * MergeParser.ParseArrayOrIdentifier, and ';'. Unlike MergeParser it always returns a statement,
 * with ArrayExpression null when the array part failed.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Prune parser
	/// </summary>
	internal sealed class PruneParser
	{
		private readonly TokenReader _reader;

		public PruneParser(TokenReader reader)
		{
			_reader = reader;
		}

		public IStatement Match()
		{
			var error = false;
			var firstToken = _reader.GetToken(0);

			_reader.Advance();

			// parse left side array
			var left = MergeParser.ParseArrayOrIdentifier(_reader, ref error);

			// parse ';'
			ParseTools.ParseSemicolon(_reader, ref error);

			return new PruneStatement {FirstToken = firstToken, ArrayExpression = left};
		}
	}
}
