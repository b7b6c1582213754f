/*
 * Parses a while statement as keyword, condition expression and block body; an error in any of the
 * three steps makes Match return null.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
	internal sealed class WhileParser
	{
		private readonly TokenReader _reader;
		public WhileParser(TokenReader reader)
		{
			_reader=reader;
		}
		public IStatement Match()
		{
			bool error=false;
			var firstToken=_reader.GetToken(0);
			ParseTools.ParseType(_reader,ref error,TokenTypes.TokenWhile,ExecutionMessages.X0445);
			ParseTools.ParseExpression(_reader,ref error,out IExpression condition);
			var body=BlockParser.Parse(_reader,ref error);
			if(error) return null;
			return new WhileStatement {
				Condition=condition,
				Body=body,
				FirstToken=firstToken,
			};
		}
	}
}
