using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Represents a CSS lexer.
    /// </summary>
    internal sealed class CssLexer
    {

        /// <summary>
        /// Represents the current text to be lexed.
        /// </summary>
        readonly string _text;
        /// <summary>
        /// Represents the current cursor position.
        /// </summary>
        int _cursor;
        /// <summary>
        /// Represents the length of the text.
        /// </summary>
        int _max;
        /// <summary>
        /// Represents the current line.
        /// </summary>
        int _line;
        /// <summary>
        /// Represents the current column.
        /// </summary>
        int _col;
        /// <summary>
        /// Creates an instance of this type.
        /// </summary>
        /// <param name="text">The text to be lexed for css</param>
        public CssLexer(string text)
        {
            // Simplification happens once here, so every line and column reported later counts
            // positions in the simplified text, not in the caller's input.
            _text = Simplify(text);
        }
        /// <summary>
        /// Normalizes a CSS text input as possible.
        /// </summary>
        /// <param name="text">The text to simplify</param>
        /// <returns>A simplified version of the text</returns>
        private string Simplify(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // "\r\n" is turned into "\n", so CRLF input keeps its line breaks. Every "\n" is
            // counted by AdvanceRowCol.
            return text.Replace("\r\n", "\n");
        }
        /// <summary>
        /// Lexes the remaining, unlexed text as a set of <see cref="CssToken" />s.
        /// </summary>
        /// <returns>A set of tokens in which adjacent values are merged.</returns>
        public IEnumerable<CssToken> Lex()
        {
            // Consecutive Value tokens wait here until a non-Value token arrives. They are then
            // emitted as one token, so a selector like "div p" reaches the parser as a single
            // Value.
            Queue<CssToken> tokens = new Queue<CssToken>();
            using var enumerator = LexInternal().GetEnumerator();
            while (enumerator.MoveNext())
            {
                var currentToken = enumerator.Current;
                if (currentToken.Type == CssTokenType.Value)
                {
                    tokens.Enqueue(currentToken);
                    continue;
                }
                if (tokens.Count > 0)
                {
                    // The queue is emptied before the punctuation token is yielded, so the merged
                    // value always comes before it. EOF is never a Value, so any trailing values
                    // are flushed by the EOF token.
                    yield return MergeTokens(tokens);
                }
                yield return currentToken;
            }
        }
        /// <summary>
        /// Merges the set of token values into a single token if they represent a value together.
        /// </summary>
        /// <remarks>
        /// This method will combine a set of tokens (should they be available) into
        /// a single value which represents the aggregated value, separated by spaces.
        /// </remarks>
        /// <param name="tokens">The set of tokens to aggregate</param>
        /// <returns>A single Value token which represents the aggregated value, separated by spaces.</returns>
        private CssToken MergeTokens(Queue<CssToken> tokens)
        {
            StringBuilder value = new StringBuilder();
            var firstValue = tokens.Dequeue();
            value.Append(firstValue.Text);
            while (tokens.Count > 0)
            {
                var currentValue = tokens.Dequeue();
                value.Append(' ');
                value.Append(currentValue.Text);
            }
            // The merged token takes the position of its first piece. For example, "a", "b" and
            // "c" at line 2, cols 1, 3 and 5 become "a b c" at line 2, col 1.
            return new CssToken(firstValue.Type, value.ToString(), firstValue.Line, firstValue.Column);
        }
        /// <summary>
        /// Lexes the remaining, unlexed text as a set of <see cref="CssToken" />s.
        /// </summary>
        /// <returns>The complete, unmerged set of CSS tokens.</returns>
        public IEnumerable<CssToken> LexInternal()
        {
            // Position state is reset on every call, so enumerating LexInternal a second time
            // starts again from line 1, col 1.
            _line = 1;
            _col = 1;

            if (string.IsNullOrEmpty(_text))
            {
                // Return an EOF when the text is null or empty
                yield return new CssToken(CssTokenType.EOF, "", _line, _col);
                yield break;
            }
            Dictionary<char, CssTokenType> charToTokenMap = new Dictionary<char, CssTokenType>()
            {
                ['{'] = CssTokenType.OpenBlock,
                ['}'] = CssTokenType.CloseBlock,
                [';'] = CssTokenType.Semicolon
            };

            _cursor = 0;
            _max = _text.Length;                        // The max length of the string

            // These mark where the pending token began. They are only moved after a token is
            // emitted, so a token that follows a comment or a quote may carry a stale start
            // position.
            int rowStart = 1;                           // Current row-start to mark the start of a token
            int colStart = 1;                           // Current column-start to mark the start of a token

            bool inDoubleQuotes = false;
            var sb = new StringBuilder();
            char currentChar;
            while (_cursor < _max)
            {
                // Handle comment skipping
                if (!inDoubleQuotes && (SkipLineComments() || SkipBlockComments()))
                    continue;

                currentChar = _text[_cursor];

                // Handling closing of double quotes
                if (inDoubleQuotes)
                {
                    sb.Append(currentChar);
                    // Quotes are kept in the token text and have no escapes. The next '"' always
                    // ends the quoted run, and spaces, braces and semicolons inside it stay part
                    // of the value.
                    inDoubleQuotes = currentChar != '"';
                    AdvanceChar();
                    continue;
                }
                // Handling opening double quotes
                if (currentChar == '"')
                {
                    sb.Append(currentChar);
                    inDoubleQuotes = true;
                    AdvanceChar();
                    continue;
                }
                // Handle whitespace
                if (currentChar == ' ' || currentChar == '\n')
                {
                    if (sb.Length > 0)
                    {
                        yield return new CssToken(CssTokenType.Value, sb.ToString(), rowStart, colStart);
                        rowStart = _line;
                        colStart = _col;
                        sb.Clear();
                    }
                    AdvanceChar();
                    continue;
                }
                if (charToTokenMap.TryGetValue(currentChar, out var tokenType))
                {
                    if (sb.Length > 0)
                    {
                        yield return new CssToken(CssTokenType.Value, sb.ToString(), rowStart, colStart);
                        rowStart = _line;
                        colStart = _col;
                        sb.Clear();
                    }
                    // A brace or semicolon always becomes a token of its own, even with no
                    // whitespace around it, so "a{" gives a Value followed by OpenBlock.
                    yield return new CssToken(tokenType, new String(currentChar, 1), _line, _col);
                    AdvanceChar();
                    continue;
                }
                sb.Append(currentChar);
                AdvanceChar();
            }
            if (sb.Length > 0)
                yield return new CssToken(CssTokenType.Value, sb.ToString(), rowStart, colStart);
            sb.Clear();
            // EOF is reported one column past the final position.
            yield return new CssToken(CssTokenType.EOF, "", _line, _col + 1);
        }
        /// <summary>
        /// Advances the cursor by 1 character but will correctly advance the row and column.
        /// </summary>
        private void AdvanceChar()
        {
            char currentChar = _text[_cursor];
            _cursor++;
            AdvanceRowCol(currentChar);
        }
        /// <summary>
        /// Advances the row and column based on a char.
        /// </summary>
        /// <param name="c">The character we just processed.</param>
        private void AdvanceRowCol(char c)
        {
            if (c == '\n')
            {
                _col = 1;
                _line += 1;
            }
            else
            {
                _col += 1;
            }
        }
        /// <summary>
        /// Skips line comments in a CSS input.
        /// </summary>
        private bool SkipLineComments()
        {
            // This needs at least two characters left, so a single '/' at the very end is treated
            // as an ordinary character.
            if (_cursor < (_max - 1) && _text[_cursor] == '/' && _text[_cursor + 1] == '/')
            {
                AdvanceChar();
                AdvanceChar();
                SkipCurrentLine();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Skips characters until the end of the line.
        /// </summary>
        private void SkipCurrentLine()
        {
            while (_cursor < _max)
            {
                if (_text[_cursor] == '\n')
                {
                    // The newline is consumed with the comment, so the line counter still moves
                    // forward.
                    AdvanceChar();
                    return;
                }
                AdvanceChar();
            }
        }
        /// <summary>
        /// Skips over block comments.
        /// </summary>
        private bool SkipBlockComments()
        {
            if (StartingBlockComments())
            {
                AdvanceChar();
                AdvanceChar();
                SkipCurrentBlock();
                return true;
            }
            return false;
        }
        private bool StartingBlockComments()
        {
            return _cursor < (_max - 1) && _text[_cursor] == '/' && _text[_cursor + 1] == '*';
        }
        /// <summary>
        /// Skips the current, block-commented block.
        /// </summary>
        private void SkipCurrentBlock()
        {
            // An unterminated block comment consumes everything up to the end of the text without
            // reporting an error.
            while (_cursor < _max)
            {
                if (_cursor < (_max - 1) && _text[_cursor] == '*' && _text[_cursor + 1] == '/')
                {
                    AdvanceChar();
                    AdvanceChar();
                    return;
                }
                AdvanceChar();
            }
        }
    }
}
