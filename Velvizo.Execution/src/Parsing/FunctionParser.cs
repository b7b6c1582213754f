using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Vocabularies;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Parser for sub-routines declaration in flow files.
	/// </summary>
	internal sealed class FunctionParser
	{
		/// <summary>
		/// Determines whether a function is next, building it from the
		/// reader if successful.
		/// </summary>
		/// <param name="reader">The source reader.</param>
		/// <param name="function">The function.</param>
		/// <returns><c>true</c> if matching; otherwise <c>false</c>.</returns>
		public static bool TryMatch(TokenReader reader, out Function function)
		{
			// Matching is a lookahead with no side effects; only Match consumes tokens.
			if (IsMatch(reader))
			{
				function = Match(reader);
				return true;
			}

			function = null;
			return false;
		}

		/// <summary>
		/// Determines whether the next token sequence is the construct
		/// managed by this parser.
		/// </summary>
		/// <param name="reader">The token reader.</param>
		/// <returns><c>true</c> for success.</returns>
		public static bool IsMatch(TokenReader reader)
		{
			// An optional "public" shifts the procedure or function keyword to offset 1.
			IToken token1 = reader.GetToken(0);

			if (token1.TokenType == TokenTypes.TokenPublic)
				return IsTokenFunction(reader.GetToken(1).TokenType);
			else
				return IsTokenFunction(token1.TokenType);
		}

		/// <summary>
		/// Determines whether a specific token type is a valid sub-routine
		/// declaration rule.
		/// </summary>
		/// <param name="type">The type to verify.</param>
		/// <returns><c>true</c> if yes.</returns>
		private static bool IsTokenFunction(TokenTypes type)
		{
			return type == TokenTypes.TokenProcedure || type == TokenTypes.TokenFunction;
		}

		/// <summary>
		/// Expects "[public] function|procedure name(params) block" and returns the function even
		/// if errors were recorded.
		/// </summary>
		private static Function Match(TokenReader reader)
		{
			bool error = false;

			// Modifiers.
			ParseTools.ParseOptionalType(reader, TokenTypes.TokenPublic, out bool isPublic);

			// Function/Procedure.
			bool isFunction = reader.GetToken(0).TokenType == TokenTypes.TokenFunction;
			ParseTools.ParseAny(reader, ref error);

			// Function name.
			IToken firstToken = reader.GetToken(0);
			ParseFunctionName(reader, ref error, out string name);

			Function function = new Function(isPublic, name, firstToken, isFunction);

			// Parameters.
			ParseTools.ParseType(reader, ref error, TokenTypes.TokenOpenParenthesis, Messages.E7002ExpectingOpenParenthesis);
			ParseParameters(reader, ref error, function);
			ParseTools.ParseType(reader, ref error, TokenTypes.TokenCloseParenthesis, Messages.E7003ExpectingCloseParenthesis);

			// Block.
			ParseBlock(reader, ref error, function);

			return function;
		}

		/// <summary>
		/// The lexer gives names with and without parameters different token types, so whichever
		/// one is present is accepted.
		/// </summary>
		private static void ParseFunctionName(TokenReader reader, ref bool errorFound, out string name)
		{
			if (reader.GetToken(0).TokenType == TokenTypes.TokenFunctionNoParameters)
				ParseTools.ParseType(reader, ref errorFound, TokenTypes.TokenFunctionNoParameters, Messages.E7004ExpectingTableName, out name);
			else
				ParseTools.ParseType(reader, ref errorFound, TokenTypes.TokenFunctionParameters, Messages.E7004ExpectingTableName, out name);
		}

		private static void ParseParameters(TokenReader reader, ref bool errorFound, Function function)
		{
			int paramNbr = 0;

			// Parsing stops at the first error or at any end marker, so a missing close
			// parenthesis is reported by the caller rather than looping.
			while (!errorFound && !IsEndParameters(reader))
			{
				// The numbering is 1-based, and only the first parameter is allowed without a
				// leading comma.
				paramNbr++;
				ParseParameter(reader, ref errorFound, function, paramNbr);
			}
		}

		private static void ParseParameter(TokenReader reader, ref bool errorFound, Function function, int paramNbr)
		{
			// If it is not the first token, we need a separator.
			if (paramNbr > 1)
				ParseTools.ParseType(reader, ref errorFound, TokenTypes.TokenComma, Messages.E8001ExpectingComma);

			if (!errorFound)
			{
				ParameterSense sense;

				// Get sense.
				switch (reader.GetToken(0).TokenType)
				{
					case TokenTypes.TokenRef:
						{
							sense = ParameterSense.ParameterRef;
							reader.Advance();
						}
						break;

					case TokenTypes.TokenOut:
						{
							sense = ParameterSense.ParameterOut;
							reader.Advance();
						}
						break;

					default:
						{
							sense = ParameterSense.ParameterIn;
						}
						break;
				}

				ParseTools.ParseType(reader, ref errorFound, TokenTypes.TokenOperandIdentifier, Messages.E7050ExpectingParameterName, out string name);

				if (!errorFound)
				{
					Parameter parameter = new Parameter
					{
						Name = name,
						Sense = sense,
						VariableId = 0
					};

					function.Parameters.Add(parameter);
				}
			}
		}

		private static bool IsEndParameters(TokenReader reader)
		{
			switch (reader.GetToken(0).TokenType)
			{
				case TokenTypes.TokenEOF:
				case TokenTypes.TokenCloseParenthesis:
				// A following function name token also ends the list, which stops a runaway loop
				// when the close parenthesis is missing.
				case TokenTypes.TokenFunctionNoParameters:
				case TokenTypes.TokenFunctionParameters:
					return true;

				default:
					return false;
			}
		}

		private static void ParseBlock(TokenReader reader, ref bool errorFound, Function function)
		{
			function.Body = BlockParser.Parse(reader, ref errorFound);
		}
	}
}
