/*
 * Shared helpers that consume expected tokens from a TokenReader and record errors on it. The
 * methods that take a ref error flag do nothing once it is true: they neither advance nor report.
 * A parser can therefore chain a whole sequence of them, and only the first failure produces a
 * message, with the reader left at the offending token.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.Parsing
{
	/// <summary>
	/// Utility methods to ease parsing tasks
	/// </summary>
	internal static class ParseTools
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ParseSemicolon(TokenReader reader, ref bool errorFound)
		{
			ParseType(reader, ref errorFound, TokenTypes.TokenSemicolon, "';' expected");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ParseType(TokenReader reader, ref bool errorFound, TokenTypes expectedType, string expectedDescription)
		{
			ParseType(reader, ref errorFound, expectedType, expectedDescription, out _);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ParseType(TokenReader reader, ref bool errorFound, TokenTypes expectedType, string expectedDescription, out string text)
		{
			// On a mismatch the token is not consumed and text is null; on a match its text is
			// returned and the reader advances.
			if (!errorFound)
			{
				var token = reader.GetToken(0);
				
				if (token.TokenType != expectedType)
				{
					reader.Errors.Add(token, expectedDescription);
					errorFound = true;
					text = null;
					return;
				}

				text = token.Text;
				reader.Advance();
			}
			else
			{
				text = null;
			}
		}

		/// <summary>
		/// Set-based variant that accepts any of the given types and returns the matched token
		/// itself, or null on failure or when an earlier error is set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ParseType(TokenReader reader, ref bool errorFound, HashSet<TokenTypes> matchingTypes, string expectedDescription, out IToken token)
		{
			if (errorFound)
			{
				token = null;
				return;
			}

			token = reader.GetToken(0);

			if (!matchingTypes.Contains(token.TokenType))
			{
				reader.Errors.Add(token, expectedDescription);
				errorFound = true;
				token = null;
				return;
			}

			reader.Advance();
		}

		/// <summary>
		/// Ignores the error flag, consumes the token only if it has the given type, and reports
		/// through found whether it did.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ParseOptionalType(TokenReader reader, TokenTypes optionalType, out bool found)
		{
			var token = reader.GetToken(0);

			if (token.TokenType == optionalType)
			{
				reader.Advance();
			}

			found = token.TokenType == optionalType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ParseAny(TokenReader reader, ref bool errorFound)
		{
			if (!errorFound)
			{
				reader.Advance();
			}
		}

		/// <summary>
		/// Advances up to, but not past, the next end-of-file, newline, comment or semicolon token,
		/// so the terminator is left for the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SkipCurrentStatement(TokenReader reader)
		{
			while (!IsEndStatement(reader))
			{
				reader.Advance();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsEndStatement(TokenReader reader)
		{
			var type = reader.GetToken(0).TokenType;

			if (type == TokenTypes.TokenEOF || type == TokenTypes.TokenNewLine || type == TokenTypes.TokenComment || type == TokenTypes.TokenSemicolon)
			{
				return true;
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ParseExpression(TokenReader reader, ref bool errorFound, out IExpression expression)
		{
			if (errorFound)
			{
				expression = null;
				return false;
			}

			var token = reader.GetToken(0);

			// When TryMatch fails, a generic message is placed at the token where the expression
			// should have begun.
			if (ExpressionParser.TryMatch(reader, ref errorFound, out expression))
			{
				return true;
			}

			reader.Errors.Add(token, "Expression expected");
			errorFound = true;
			return false;
		}
	}
}
