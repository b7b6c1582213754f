/*
 * Parses a webservice declaration: the keyword, an optional parenthesised expression stored as the
 * HTTP method, then one or more comma-separated identifiers and a semicolon. TryParse checks only
 * the leading keyword; past that point it returns true with a declaration. Problems are recorded
 * in the reader's error list rather than in the result.
 */
#region Using directives

using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Collections.Generic;

#endregion

namespace Velvizo.Execution.Parsing
{
	internal sealed class WebserviceParser
	{
		private readonly TokenReader _reader;
		public WebserviceParser(TokenReader reader)
		{
			_reader=reader;
		}

		public bool TryParse(out WebserviceDeclaration declaration)
		{
			if(_reader.GetToken(0).TokenType!=TokenTypes.TokenWebservice)
			{ declaration=null; return false; }

			declaration=Match();
			return true;
		}

		private WebserviceDeclaration Match()
		{
			bool error=false;
			var firstToken=_reader.GetToken(0);
			ParseTools.ParseType(_reader,ref error,TokenTypes.TokenWebservice,ExecutionMessages.X0466);

			ParseTools.ParseOptionalType(_reader,TokenTypes.TokenOpenParenthesis,out bool success);
			IExpression httpMethod=null;
			if(success)
			{
				ParseTools.ParseExpression(_reader,ref error,out httpMethod);
				ParseTools.ParseType(_reader,ref error,TokenTypes.TokenCloseParenthesis,ExecutionMessages.X0236);
			}
			return new WebserviceDeclaration {
				FirstToken=firstToken,
				OptionalMethod=httpMethod,
				Identifiers=ParseIdentifierList(error),
			};
		}

		/// <summary>
		/// The error flag arrives by value and is used locally: once any identifier fails, it ends
		/// the comma loop.
		/// </summary>
		private List<IToken> ParseIdentifierList(bool error)
		{
			var list=new List<IToken>();
			error=ParseFirstIdentifier(error,list);
			var token=_reader.GetToken(0);
			// For `webservice a, b;` the first identifier a is added, then the comma is consumed,
			// b is added, and the loop stops at the semicolon.
			while(!error && token.TokenType==TokenTypes.TokenComma)
			{
				ParseTools.ParseAny(_reader,ref error);
				token=_reader.GetToken(0);
				ParseTools.ParseType(_reader,ref error,TokenTypes.TokenOperandIdentifier,ExecutionMessages.X0467);
				list.Add(token);
				token=_reader.GetToken(0);
			}
			ParseTools.ParseSemicolon(_reader,ref error);
			return list;
		}

		/// <summary>
		/// Returns the updated flag; a non-identifier is recorded as X0467 and left unconsumed.
		/// </summary>
		private bool ParseFirstIdentifier(bool error,List<IToken> list)
		{
			var token=_reader.GetToken(0);
			if(token.TokenType==TokenTypes.TokenOperandIdentifier)
			{
				list.Add(token);
				_reader.Advance();
			}
			else
			{
				error=true;
				_reader.Errors.Add(token,ExecutionMessages.X0467);
			}
			return error;
		}
	}
}
