using System;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Represents a CssParser.
    /// </summary>
    internal sealed class CssParser
    {
        /// <summary>
        /// Represents the css text.
        /// </summary>
        readonly string _text;
        /// <summary>
        /// Represents the current cursor position.
        /// </summary>
        int _cursor;
        /// <summary>
        /// Represents the maximum cursor position.
        /// </summary>
        int _max;
        /// <summary>
        /// Represents the parser result.
        /// </summary>
        CssParserResult _result;
        /// <summary>
        /// Represents the current set of tokens.
        /// </summary>
        List<CssToken> _tokens;
        /// <summary>
        /// Creates an instance of this type.
        /// </summary>
        /// <param name="text">The css text to parse.</param>
        public CssParser(string text)
        {
            _text = text;
        }
        /// <summary>
        /// Parses the output.
        /// </summary>
        public CssParserResult Parse()
        {
            CssLexer lexer = new CssLexer(_text);
            // The token list always ends with EOF, so _tokens[_cursor] stays in range as long as
            // nothing advances past EOF.
            _tokens = new List<CssToken>(lexer.Lex());
            _cursor = 0;
            _max = _tokens.Count;

            _result = new CssParserResult()
            {
                Root = new CssNode(),
                Errors = new List<string>()
            };

            ParseSelectorContent(_result.Root);

            // Anything left that is neither a selector nor a property stops the parse. Only this
            // first stop is reported, and the remaining tokens are ignored.
            if (_tokens[_cursor].Type != CssTokenType.EOF)
                AddTokenError("Selector, Property or EOF");
            
            return _result;
        }
        /// <summary>
        /// Attempts to parse the selector content.
        /// </summary>
        /// <param name="node">The current node</param>
        private void ParseSelectorContent(CssNode node)
        {
            while(MatchChildSelector(node) || MatchProperty(node)) ;
        }
        /// <summary>
        /// Attempts to match a property.
        /// </summary>
        /// <param name="node">The CssNode to use for the match.</param>
        /// <returns>True if a property was matched, otherwise false.</returns>
        private bool MatchProperty(CssNode node)
        {
            var token = _tokens[_cursor];
            if (token.Type == CssTokenType.Value &&
                TextMatchesProperty(token.Text, out string key, out string value))
            {
                // Removing the key before adding it lets a later duplicate property replace an
                // earlier one, where Add alone would throw.
                node.Properties.Remove(key);
                node.Properties.Add(key, value);
                _cursor += 1;
                AdvanceIfSemicolon();
                return true;
            }
            return false;
        }

        private bool TextMatchesProperty(string text, out string property, out string value)
 => CssPropertyLexer.TryParseProperty(text, out property, out value);
        /// <summary>
        /// Attempts to match a child selector.
        /// </summary>
        /// <param name="node">The node to match it to</param>
        /// <returns>True if a child selector was matched, otherwise false</returns>
        private bool MatchChildSelector(CssNode node)
        {
            // The `_cursor < _max - 1` check stops the lookahead from reading past EOF.
            if (_tokens[_cursor].Type == CssTokenType.Value &&
                _cursor < (_max - 1) &&
                _tokens[_cursor + 1].Type == CssTokenType.OpenBlock)
            {
                var selectorNode = new CssNode()
                {
                    Selector = _tokens[_cursor].Text
                };
                // This skips both the selector Value and the OpenBlock.
                _cursor += 2;
                node.Children.Add(selectorNode);
                ParseSelectorContent(selectorNode);
                // A missing '}' is recorded as an error and parsing carries on in the parent
                // without consuming a token.
                ParseClosingBlock();
                AdvanceIfSemicolon();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Advances the cursor if the next token is a semicolon.
        /// </summary>
        private void AdvanceIfSemicolon()
        {
            if (_tokens[_cursor].Type == CssTokenType.Semicolon)
                _cursor += 1;
        }
        /// <summary>
        /// Parses the closing block. 
        /// </summary>
        private void ParseClosingBlock()
        {
            if (_tokens[_cursor].Type != CssTokenType.CloseBlock)
            {
                AddTokenError("'}'");
                return;
            }
            _cursor += 1;
        }
        /// <summary>
        /// Adds an expectation based failure for a token.
        /// </summary>
        /// <param name="expected">The expected token.</param>
        private void AddTokenError(string expected)
        {
            var currentToken = _tokens[_cursor];
            // Placeholder {2} is the expected text, and the position comes from the token found at
            // the cursor.
            var errorText = string.Format("Parser Error : Expected a {2} at line {0}, col {1}", currentToken.Line, currentToken.Column, expected);
            _result.Errors.Add(errorText);
        }
    }
}
