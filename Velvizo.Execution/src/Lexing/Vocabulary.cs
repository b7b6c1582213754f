/*
 * Recognises tokens for the lexer, one kind per method, at the reader's current position. Each
 * instance builds its own lookup tree of operator symbols, while the keyword table is static and
 * shared by all instances. TryReadWord uses that table to tell keywords from identifiers. When the
 * string, number and word readers return false, they leave the reader where it was and set the
 * token to null. SkipCommentsAndWhitespace moves past blanks and // line comments.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Velvizo.Execution.Lexing
{
	public sealed class Vocabulary
	{
		/// <summary>
		/// Rebuilt from the symbol table in every constructor.
		/// </summary>
		private readonly LexerTree _symbols;
		/// <summary>
		/// Shared by all instances and loaded by the first constructor that runs.
		/// </summary>
		private static Dictionary<string, TokenTypes> _reservedWords;

		public Vocabulary()
		{
			var symbols = LoadSymbols();

			_symbols = BuildTree(symbols);

			if (_reservedWords == null)
			{
				_reservedWords = LoadKeywords();
			}
		}

		public bool IsReservedWord(string identifier)
		{
			return _reservedWords.ContainsKey(identifier);
		}

		public IEnumerable<string> Keywords
		{
			get { return _reservedWords.Keys; }
		}

		private LexerTree BuildTree(Dictionary<string, TokenTypes> keywords)
		{
			LexerTree tree = new LexerTree();

			foreach (KeyValuePair<string, TokenTypes> pair in keywords)
			{
				tree.AddKeyword(pair.Key, pair.Value);
			}

			return tree;
		}

		private Dictionary<string, TokenTypes> LoadSymbols()
		{
			// Pairs such as "=" and "==" or "+" and "+=" both appear here, and telling them apart
			// is left to the tree's matching.
			return new Dictionary<string, TokenTypes>
			{
				{ "+", TokenTypes.TokenPlusUnresolved },
				{ "-", TokenTypes.TokenMinusUnresolved },
				{ "/", TokenTypes.TokenDivide },
				{ "*", TokenTypes.TokenMultiply },
				{ "%", TokenTypes.TokenModulus },
				{ "(", TokenTypes.TokenOpenParenthesis },
				{ ")", TokenTypes.TokenCloseParenthesis },
				{ "{", TokenTypes.TokenOpenBlock },
				{ "}", TokenTypes.TokenCloseBlock },
				{ ",", TokenTypes.TokenComma },
				{ ";", TokenTypes.TokenSemicolon },
				{ "<", TokenTypes.TokenLessThan },
				{ "<=", TokenTypes.TokenLessEqual },
				{ "==", TokenTypes.TokenEqualTo },
				{ ">=", TokenTypes.TokenMoreEqual },
				{ ">", TokenTypes.TokenMoreThan },
				{ "!=", TokenTypes.TokenDifferent },
				{ "=", TokenTypes.TokenAssign },
				{ "&", TokenTypes.TokenConcatenate },
				{ "+=", TokenTypes.TokenAssignPlus },
				{ "-=", TokenTypes.TokenAssignMinus },
				{ "*=", TokenTypes.TokenAssignProduct },
				{ "/=", TokenTypes.TokenAssignDivision },
				{ "%=", TokenTypes.TokenAssignModulus },
				{ "&=", TokenTypes.TokenAssignConcatenate },
				{ "++", TokenTypes.TokenIncrement },
				{ "--", TokenTypes.TokenDecrement },
				{ "[", TokenTypes.TokenOpenArray },
				{ "]", TokenTypes.TokenCloseArray },
			};
		}

		private Dictionary<string, TokenTypes> LoadKeywords()
		{
			// Keys are lower case and the dictionary uses the default case-sensitive comparer, so
			// "If" is read as an identifier, not a keyword.
			return new Dictionary<string, TokenTypes>
			{
				{ "and", TokenTypes.TokenAnd },
				{ "break", TokenTypes.TokenBreak },
				{ "case", TokenTypes.TokenCase },
				{ "const", TokenTypes.TokenConst },
				{ "debug", TokenTypes.TokenDebug },
				{ "default", TokenTypes.TokenDefault },
				{ "delete", TokenTypes.TokenDelete },
				{ "desc", TokenTypes.TokenDesc },
				{ "else", TokenTypes.TokenElse },
				{ "event", TokenTypes.TokenEvent },
				{ "fail", TokenTypes.TokenFail },
				{ "false", TokenTypes.TokenFalse },
				{ "for", TokenTypes.TokenFor },
				{ "foreach", TokenTypes.TokenForeach },
				{ "function", TokenTypes.TokenFunction },
				{ "if", TokenTypes.TokenIf },
				{ "in", TokenTypes.TokenIn },
				{ "insert", TokenTypes.TokenInsert },
				{ "like", TokenTypes.TokenLike },
				{ "limit", TokenTypes.TokenLimit },
				{ "link", TokenTypes.TokenLink },
				{ "merge", TokenTypes.TokenMerge },
				{ "navigate", TokenTypes.TokenNavigate },
				{ "not", TokenTypes.TokenNot },
				{ "null", TokenTypes.TokenNull },
				{ "or", TokenTypes.TokenOr },
				{ "order", TokenTypes.TokenOrder },
				{ "out", TokenTypes.TokenOut },
				{ "offset", TokenTypes.TokenOffset },
				{ "parameters", TokenTypes.TokenParameters },
				{ "procedure", TokenTypes.TokenProcedure },
				{ "prune", TokenTypes.TokenPrune },
				{ "public", TokenTypes.TokenPublic },
				{ "ref", TokenTypes.TokenRef },
				{ "return", TokenTypes.TokenReturn },
				{ "serverlock", TokenTypes.TokenServerlock },
				{ "skip", TokenTypes.TokenSkip },
				{ "switch", TokenTypes.TokenSwitch },
				{ "transaction", TokenTypes.TokenTransaction },
				{ "true", TokenTypes.TokenTrue },
				{ "update", TokenTypes.TokenUpdate },
				{ "var", TokenTypes.TokenVar },
				{ "webservice", TokenTypes.TokenWebservice },
				{ "where", TokenTypes.TokenWhere },
				{ "while", TokenTypes.TokenWhile },
			};
		}

		public bool TryReadSymbol(TextReader reader, out IToken token)
		{
			TokenTypes type;

			if (_symbols.TryGetToken(reader, out type))
			{
				token = reader.CreateToken(type);
				return true;
			}

			token = null;

			return false;
		}

		public bool TryReadStringLiteral(TextReader reader, out IToken token)
		{
			if (reader.GetCharacter(0) == '"')
			{
				// There is no escape handling: the literal ends at the next quote. For the input
				// "ab" with its quotes, index is 3, one quote is discarded, 2 characters are read,
				// the token is created, and the closing quote is discarded.
				int index = reader.FindNext('"', 1);

				if (index != -1)
				{
					reader.Discard(1);
					reader.ReadWord(index - 1);
					token = reader.CreateToken(TokenTypes.TokenLiteralString);
					reader.Discard(1);
					return true;
				}
			}

			token = null;

			return false;
		}

		/// <summary>
		/// Reads digits, an optional dot, then more digits, with no sign or exponent: "12.5" gives
		/// offset 4, ".5" gives 2, and "7." gives 2 and parses. A lone "." gives 1, fails to parse
		/// and returns false.
		/// </summary>
		public bool TryReadNumericLiteral(TextReader reader, out IToken token)
		{
			int offset = 0;

			ReadDigits(reader, ref offset);
			ReadOptionalCharacter(reader, '.', ref offset);
			ReadDigits(reader, ref offset);

			// This is true for any offset of at least 1; zero means no character matched.
			if (offset > 1 || offset == 1)
			{
				double value;

				// The invariant culture keeps the dot as the decimal separator whatever the
				// machine's locale is.
				if (double.TryParse(reader.PeekWord(offset), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
				{
					reader.ReadWord(offset);
					token = reader.CreateToken(TokenTypes.TokenLiteralNumber);
					return true;
				}
			}

			token = null;

			return false;
		}

		/// <summary>
		/// Up to two leading $ signs may come before the letter the word must start with: "$$x" and
		/// "$x" qualify, but "$1" and "_a" do not.
		/// </summary>
		private bool IsWord(TextReader reader)
		{
			int offset = 0;

			ReadOptionalCharacter(reader, '$', ref offset);
			ReadOptionalCharacter(reader, '$', ref offset);

			return (!reader.EOF(offset) && IsLetter(reader.GetCharacter(offset)));
		}

		public bool TryReadWord(TextReader reader, out IToken token)
		{
			if (IsWord(reader))
			{
				string word;

				ReadWord(reader, out word);

				TokenTypes type;

				if (_reservedWords.TryGetValue(word, out type))
				{
					token = reader.CreateToken(type);
					return true;
				}

				token = reader.CreateToken(TokenTypes.TokenIdentifier);
				return true;
			}

			token = null;

			return false;
		}

		/// <summary>
		/// Reads letter-led segments joined by single dots. A dot not followed by a letter is still
		/// taken, so "x.5" yields the word "x." and "a..b" yields "a.".
		/// </summary>
		private void ReadWord(TextReader reader, out string word)
		{
			int offset = 0;

			ReadOptionalCharacter(reader, '$', ref offset);
			ReadOptionalCharacter(reader, '$', ref offset);
			ReadIdentifierSegment(reader, ref offset);
			ReadOptionalCharacter(reader, '.', ref offset);

			while (IsIdentifierSegment(reader, offset))
			{
				ReadIdentifierSegment(reader, ref offset);
				ReadOptionalCharacter(reader, '.', ref offset);
			}

			word = reader.ReadWord(offset);
		}

		private bool IsIdentifierSegment(TextReader reader, int offset)
		{
			return (!reader.EOF(offset) && IsLetter(reader.GetCharacter(offset)));
		}

		private void ReadIdentifierSegment(TextReader reader, ref int offset)
		{
			// The first character is taken unchecked because every caller has already confirmed it
			// is a letter.
			offset++;

			while (!reader.EOF(offset) && IsLetterOrDigit(reader.GetCharacter(offset)))
			{
				offset++;
			}
		}

		private void ReadOptionalCharacter(TextReader reader, char wildcard, ref int offset)
		{
			if (!reader.EOF(offset) && (reader.GetCharacter(offset) == wildcard))
			{
				offset++;
			}
		}

		private void ReadDigits(TextReader reader, ref int offset)
		{
			while (!reader.EOF(offset) && IsDigit(reader.GetCharacter(offset)))
			{
				offset++;
			}
		}

		/// <summary>
		/// Only ASCII letters count; underscores and accented letters are not part of words.
		/// </summary>
		private static bool IsLetter(char c)
		{
			if (c >= 'a' && c <= 'z')
			{
				return true;
			}

			if (c >= 'A' && c <= 'Z')
			{
				return true;
			}

			return false;
		}

		private static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		private static bool IsLetterOrDigit(char c)
		{
			return IsLetter(c) || IsDigit(c);
		}

		public void SkipCommentsAndWhitespace(TextReader reader)
		{
			bool found = true;

			while (found && !reader.EOF())
			{
				switch (reader.GetCharacter(0))
				{
					case ' ':
					case '\t':
					case '\r':
					case '\n':
						reader.Discard(1);
						continue;
					// A "/" not followed by a second "/" ends the skipping, so it can then be read
					// as the divide symbol.
					case '/':
						if (reader.EOF(1))
						{
							found = false;
						}
						else
						{
							if (reader.GetCharacter(1) == '/')
							{
								reader.Discard(2);
								SkipLine(reader);
							}
							else
							{
								found = false;
							}
						}
						continue;
					default:
						found = false;
						break;
				}
			}
		}

		/// <summary>
		/// Stops at the newline without consuming it; the whitespace case of the caller's loop
		/// removes it on the next pass.
		/// </summary>
		private static void SkipLine(TextReader reader)
		{
			while (!reader.EOF() && reader.GetCharacter(0) != '\n')
			{
				reader.Discard(1);
			}
		}
	}
}
