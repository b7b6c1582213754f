/*
 * Parses an event declaration: an event keyword token, a name token, an optional parenthesized
 * list of parameters, and a block body read by BlockParser. TryParse peeks with Match and only
 * then calls Parse, which consumes tokens from the shared TokenReader in source order. Parameters
 * are stored on the Event itself. The name and body go into a Function assigned to FunctionBody.
 * Failures travel through a ref bool error flag, and once it is set the parameter loop stops.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;


namespace Velvizo.Execution.Parsing
{
	public sealed class EventParser
	{

		private readonly TokenReader _reader;


		[MethodImpl(MethodImplOptions.NoInlining)]
		public EventParser(TokenReader reader)
		{
			_reader = reader;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Match()
		{
			// Event($oGen, ...
			//  ^ 

			var first = _reader.GetToken(0);
			// Match only peeks at the current token and never advances, so TryParse leaves the
			// reader where it was when it returns false.
			return first.TokenType == TokenTypes.TokenEvent;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryParse(out Event formEvent)
		{
			if (Match()) return Parse(out formEvent);

			formEvent = null;
			return false;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Parse(out Event ev)
		{
			// Event($oGen, ...
			//  ^ 

			var firstToken = _reader.GetToken(0);
			// The event keyword is consumed here, so the next token read is the name.
			_reader.Advance();

			var error = false;

			// Event($oGen, string pName ...
			//       ^

			var nameTypes = new HashSet<TokenTypes>
			{
				TokenTypes.TokenOperandIdentifier,
				TokenTypes.TokenFunctionParameters,
				TokenTypes.TokenFunctionNoParameters
			};
			// Three token kinds are accepted as the event name: a plain identifier, or either of
			// the two function-style tokens.
			ParseTools.ParseType(_reader, ref error, nameTypes, "Event name expected", out IToken evName);
			// By this point the reader has already moved past the event keyword, even though no
			// Event is returned.
			if (evName == null)
			{
				ev = null;
				return false;
			}

			ev = new Event
			{
				FirstToken = firstToken
			};

			// Event($oGen, string pName ...
			//             ^

			ParseParameters(ev, ref error);

			// Event($oGen, string pName )
			//                            ^ 

			// Create function for building parameters and function body
			ev.FunctionBody = new Function(false, evName.Text, evName, false)
			{
				Body = BlockParser.Parse(_reader, ref error)
			};

			// True means a name was read; the local error flag is not returned, so problems in the
			// parameters or body do not change this result.
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseParameters(Event ev, ref bool error)
		{
			// Event($oGen, ...
			//            ^

			ParseTools.ParseOptionalType(_reader, TokenTypes.TokenOpenParenthesis, out bool parenthesis);
			// The parameter list is optional. Without an open parenthesis, the block body follows
			// the name directly.
			if (parenthesis)
			{
				ParseParametersInner(ev, ref error);
				// Once a parenthesis is opened, a closing one is required; ParseTools reports its
				// absence through the error flag.
				ParseTools.ParseType(_reader, ref error, TokenTypes.TokenCloseParenthesis, "Close parenthesis expected");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseParametersInner(Event ev, ref bool error)
		{
			// Event($oGen, ...
			//             ^

			while (ParseOptionalParameter(ev, ref error))
			{
				// repeat while can get parameters
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ParseOptionalParameter(Event ev, ref bool error)
		{
			// An error from an earlier parameter makes this return false, which ends the loop in
			// ParseParametersInner.
			if (error) return false;

			// Event($oGen, string s, ...
			//              ^

			var token = _reader.GetToken(0);
			// A bare identifier is an input parameter and takes exactly one token.
			if (token.TokenType == TokenTypes.TokenOperandIdentifier)
			{
				// parameter in
				ev.AddParameterIn(token);

				_reader.Advance();
			}
			else if (token.TokenType == TokenTypes.TokenRef || token.TokenType == TokenTypes.TokenOut)
			{
				// parameter ref or parameter out
				var tokenSense = token;
				
				_reader.Advance();
				
				// The name token is captured before ParseType checks it, so AddParameterOutRef
				// receives both the ref/out keyword and the name.
				token = _reader.GetToken(0);
				ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, "Parameter name expected");

				ev.AddParameterOutRef(tokenSense, token);
			}

			// Event($oGen, string s, int p )
			//                    ^      ^

			token = _reader.GetToken(0);

			// Only a comma continues the loop. For "(a, ref b)", "a" is added and the comma
			// consumed, then "ref b" is added and ")" ends the loop. For "()", the first token
			// matches no branch and is not a comma, so no parameter is added.
			if (!error && token.TokenType == TokenTypes.TokenComma)
			{
				// Advance to next parameter
				_reader.Advance();
				return true;
			}

			// Not a comma, it can be a close parenthesis or a colon
			return false;
		}





	}



}
