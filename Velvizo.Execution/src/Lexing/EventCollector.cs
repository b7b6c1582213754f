/*
 * Lexes the whole source once and maps each identifier that directly follows an event keyword to
 * that identifier's line; any other token after the keyword cancels the pending match.
 */
using System.Collections.Generic;

namespace Velvizo.Execution.Lexing
{
	public sealed class EventCollector
	{
		private readonly string _source;
		public EventCollector(string source)
		{
			_source=source;
		}

		public Dictionary<string,int> CollectEvents()
		{
			bool next=false;
			var response=new Dictionary<string,int>();
			var lang=new Vocabulary();
			var lexer=new Lexer(_source,lang);
			var token=lexer.NextToken();
			while(token.TokenType!=TokenTypes.TokenEOF)
			{
				if(token.TokenType==TokenTypes.TokenEvent)
				{
					next=true;
				}
				else if(next)
				{
					if(token.TokenType==TokenTypes.TokenIdentifier)
					{
						// A second event with the same name makes Add throw, since Dictionary.Add
						// rejects duplicate keys.
						response.Add(token.Text,token.Line);
					}
					next=false;
				}
				token=lexer.NextToken();
			}
			return response;
		}
	}
}
