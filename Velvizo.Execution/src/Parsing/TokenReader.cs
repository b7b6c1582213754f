/*
 * Reads the whole lexer output into a list at construction time. Unexpected tokens are reported
 * and left out, and the EOF token ends the list. A refinement pass then rewrites identifiers into
 * function, array or operand identifiers, and plus or minus into unary or binary forms, by looking
 * at neighbouring tokens. Parsers move through the list with GetToken and Advance. Advance keeps a
 * count of open blocks so that SkipStatementOrLine can resynchronize after an error without
 * leaving the current block, and it never moves past EOF.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Assistance;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    /// <summary>
    /// Provides an abstraction on top of a lexer.
    /// </summary>
    public sealed class TokenReader
    {
        private readonly List<IToken> _list;
        // The factory to produce tokens of another type than received by the lexer
        private readonly TokenFactory _factory;
        /// <summary>
        /// Net count of open-block tokens minus close-block tokens passed by Advance. Rewind resets
        /// it, and error recovery uses it as the floor.
        /// </summary>
        private int _openBrackets;

        /// <summary>
        /// Returns the reading errors encountered so far
        /// </summary>
        public ReadingErrors Errors { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TokenReader(Lexer lex, ReadingErrors errors)
        {
            _factory = new TokenFactory();
            _list = new List<IToken>();
            Errors = errors;
            IToken token = lex.NextToken();
            while (token.TokenType != TokenTypes.TokenEOF)
            {
                // Unexpected tokens are reported and dropped, so parsers never see them.
                if (token.TokenType == TokenTypes.TokenUnexpected)
                {
                    Errors.Add(token, "Unexpected token: " + token.Text);
                }
                else
                {
                    _list.Add(token);
                }
                token = lex.NextToken();
            }

            // The EOF token is always the last element: Advance stops on it, and the refinement
            // lookahead depends on it being there.
            _list.Add(token);
            Rewind();
            RefineIdentifiers();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return "Position: " + _list[Position].ToString();
        }

        /// <summary>
        /// Index of the current token; only Advance, Rewind and SkipStatementOrLine change it.
        /// </summary>
        public int Position { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefineIdentifiers()
        {
            // The final EOF element is excluded. RefineIdentifier reads position+2 only after
            // position+1 is an open parenthesis or array token, and such a token cannot be EOF, so
            // position+2 is at most the EOF index and stays in range.
            int count = _list.Count - 1;
            for (int i = 0; i < count; i++)
            {
                if (_list[i].TokenType == TokenTypes.TokenIdentifier)
                {
                    RefineIdentifier(i);
                }
                else if (_list[i].TokenType == TokenTypes.TokenMinusUnresolved)
                {
                    RefineMinus(i);
                }
                else if (_list[i].TokenType == TokenTypes.TokenPlusUnresolved)
                {
                    RefinePlus(i);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefineIdentifier(int position)
        {
            var token = _list[position];
            var next = _list[position + 1];
            if (next.TokenType == TokenTypes.TokenOpenParenthesis)
            {
                // An identifier followed directly by ( ) becomes a no-parameter function; any
                // other token after the parenthesis gives the parameter form.
                if (_list[position + 2].TokenType == TokenTypes.TokenCloseParenthesis)
                {
                    _list[position] = _factory.RefineToken(token, TokenTypes.TokenFunctionNoParameters);
                }
                else
                {
                    _list[position] = _factory.RefineToken(token, TokenTypes.TokenFunctionParameters);
                }
            }
            else if (next.TokenType == TokenTypes.TokenOpenArray)
            {
                var array = _factory.RefineToken(token, TokenTypes.TokenArrayIdentifier);
                _list[position] = array;
                // For an empty bracket pair, as in name[], the array token is flagged as an
                // operand and not an operator; name[0] keeps the flags set by the factory.
                if (_list[position + 1].TokenType == TokenTypes.TokenOpenArray && _list[position + 2].TokenType == TokenTypes.TokenCloseArray)
                {
                    array.IsOperand = true;
                    array.IsOperator = false;
                }
            }
            else
            {
                _list[position] = _factory.RefineToken(token, TokenTypes.TokenOperandIdentifier);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefineMinus(int position)
        {
            // Example: in x - 1 the minus follows x, so it becomes binary only if x is accepted by
            // Language.IsBinaryOperator; a minus at index 0 is always unary.
            if (IsBinaryOperator(position))
            {
                _list[position] = _factory.RefineToken(_list[position], TokenTypes.TokenMinusBinary);
            }
            else
            {
                _list[position] = _factory.RefineToken(_list[position], TokenTypes.TokenMinusUnary);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefinePlus(int position)
        {
            if (IsBinaryOperator(position))
            {
                _list[position] = _factory.RefineToken(_list[position], TokenTypes.TokenPlusBinary);
            }
            else
            {
                _list[position] = _factory.RefineToken(_list[position], TokenTypes.TokenPlusUnary);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsBinaryOperator(int position)
        {
            // A token at index 0 has no left operand and is never binary. Otherwise a sign is binary
            // only if the previous token is an expression token accepted by Language.IsBinaryOperator;
            // in every other case it becomes unary.
            return position != 0 && (_list[position - 1].IsExpressionToken && Language.IsBinaryOperator(_list[position - 1]));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IToken GetToken(int offset)
        {
            // Callers must keep Position + offset inside the list, or the List indexer throws.
            // Position never passes EOF, so offset 0 is always valid.
            return _list[Position + offset];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Advance()
        {
            var type = _list[Position].TokenType;
            // The block count changes as a brace is stepped over, so it reflects the nesting depth
            // at the new position.
            if (type == TokenTypes.TokenOpenBlock)
            {
                _openBrackets++;
            }
            else if (type == TokenTypes.TokenCloseBlock)
            {
                _openBrackets--;
            }
            // Position stays on EOF, so repeated Advance calls at the end do nothing and
            // GetToken(0) keeps returning EOF.
            if (type != TokenTypes.TokenEOF)
            {
                Position++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Advance(int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                Advance();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rewind()
        {
            Position = 0;
            _openBrackets = 0;
        }

        /// <summary>
        /// Helper function that skips tokens until it finds action token or a closing block.
        /// This is used to acquire a synchronisation point on errors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SkipStatementOrLine()
        {
            // The scan works on local copies, so it can be compared with the real Position and
            // block count before it is committed.
            int position = Position;
            int openBrackets = _openBrackets;
            bool searching = true;
            while (searching)
            {
                var tokenType = _list[position].TokenType;
                // A semicolon ends the statement; the scan stops just after it.
                if (tokenType == TokenTypes.TokenSemicolon)
                {
                    position++;
                    searching = false;
                }
                else if (tokenType == TokenTypes.TokenOpenBlock)
                {
                    position++;
                    openBrackets++;
                }
                else if (tokenType == TokenTypes.TokenCloseBlock)
                {
                    // A closing brace that closes a block opened during this scan is consumed, and
                    // the scan stops there. A brace that closes the enclosing block is left for
                    // the block parser. Example: at depth 1 with tokens a { b } c, the scan passes
                    // a, raises the count to 2 at {, passes b, consumes } back to 1, and stops
                    // before c.
                    if (openBrackets > _openBrackets)
                    {
                        position++;
                        openBrackets--;
                    }
                    searching = false;
                }
                else if (tokenType == TokenTypes.TokenEOF)
                {
                    searching = false;
                }
                else
                {
                    position++;
                }
            }

            // If nothing was skipped, for example when the scan starts on the enclosing block's
            // closing brace, one Advance forces progress so recovery cannot stall on the same
            // token; at EOF, Advance stays in place.
            if (Position == position)
            {
                Advance();
            }
            else
            {
                // Position and block count are committed together, so _openBrackets matches the
                // new position.
                Position = position;
                _openBrackets = openBrackets;
            }
        }
    }
}
