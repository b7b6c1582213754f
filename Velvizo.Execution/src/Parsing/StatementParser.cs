/*
 * Dispatches on the type of the current token to parse one statement. IsMatch accepts a fixed set
 * of leading token types, Match maps each of them to a routine, and TryMatch wraps Match with
 * error recovery. Most statement kinds go to a dedicated parser built over the same TokenReader,
 * so they all advance one shared position and add to one error list. Constant, return, break and
 * skip are parsed inline with a local error flag. When a statement adds errors, TryMatch
 * resynchronizes the reader so that the next statement can still be parsed.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    internal sealed class StatementParser
    {
        /// <summary>
        /// The shared reader; each sub-parser created below receives this same instance, so
        /// whatever it consumes is also consumed for the caller.
        /// </summary>
        private readonly TokenReader _reader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatementParser(TokenReader reader)
        {
            _reader = reader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsMatch()
        {
            // This list must stay in step with the cases in Match; a token type accepted here but
            // not handled there would fall into Match's default branch and record an error.
            switch (_reader.GetToken(0).TokenType)
            {
                case TokenTypes.TokenDebug:
                case TokenTypes.TokenConst:
                case TokenTypes.TokenVar:
                case TokenTypes.TokenIf:
                case TokenTypes.TokenSwitch:
                case TokenTypes.TokenWhile:
                case TokenTypes.TokenFor:
                // TokenReader has already refined every plain identifier into an operand, function
                // or array identifier, so a bare TokenIdentifier is not accepted here.
                case TokenTypes.TokenOperandIdentifier:
                case TokenTypes.TokenFunctionNoParameters:
                case TokenTypes.TokenFunctionParameters:
                case TokenTypes.TokenArrayIdentifier:
                case TokenTypes.TokenReturn:
                case TokenTypes.TokenBreak:
                case TokenTypes.TokenInsert:
                case TokenTypes.TokenDelete:
                case TokenTypes.TokenForeach:
                case TokenTypes.TokenServerlock:
                case TokenTypes.TokenSkip:
                case TokenTypes.TokenMerge:
                case TokenTypes.TokenPrune:
                case TokenTypes.TokenTransaction:
                case TokenTypes.TokenUpdate:
                case TokenTypes.TokenNavigate:
                    return true;

                default:
                    return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryMatch(out IStatement statement)
        {
            if (IsMatch())
            {
                // The error count is recorded before parsing so that only errors produced by this
                // statement trigger recovery; errors left over from earlier statements do not.
                var errors = _reader.Errors.List.Count;
                statement = Match();
                if(_reader.Errors.List.Count > errors)
                {
                    // Skips to the next semicolon or block boundary, so the next call starts at a
                    // likely statement start instead of in the middle of a broken one.
                    _reader.SkipStatementOrLine();
                }
                // Returns true even when the statement had errors; the statement may then be a
                // partial node or null, depending on the sub-parser.
                return true;
            }
            // Nothing is consumed when the current token cannot begin a statement.
            statement = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IStatement Match()
        {
            switch (_reader.GetToken(0).TokenType)
            {
                case TokenTypes.TokenDebug:
                    return MatchDebug();
                case TokenTypes.TokenOperandIdentifier:
                    return MatchAssignment();
                case TokenTypes.TokenReturn:
                    return MatchReturn();
                case TokenTypes.TokenIf:
                    return MatchIfElse();
                case TokenTypes.TokenSwitch:
                    return MatchSwitch();
                case TokenTypes.TokenWhile:
                    return MatchWhile();
                case TokenTypes.TokenFor:
                    return MatchFor();
                case TokenTypes.TokenVar:
                    return MatchVariables();
                case TokenTypes.TokenInsert:
                    return MatchInsert();
                case TokenTypes.TokenDelete:
                    return MatchDelete();
                case TokenTypes.TokenForeach:
                    return MatchForeach();
                case TokenTypes.TokenServerlock:
                    return MatchServerlock();
                case TokenTypes.TokenBreak:
                    return MatchBreak();
                case TokenTypes.TokenSkip:
                    return MatchSkip();
                case TokenTypes.TokenConst:
                    return MatchConstant();
                case TokenTypes.TokenFunctionNoParameters:
                case TokenTypes.TokenFunctionParameters:
                case TokenTypes.TokenArrayIdentifier:
                    return MatchFunctionOrArray();
                case TokenTypes.TokenMerge:
                    return MatchMerge();
                case TokenTypes.TokenPrune:
                    return MatchPrune();
                case TokenTypes.TokenTransaction:
                    return MatchTransaction();
                case TokenTypes.TokenUpdate:
                    return MatchUpdate();
                case TokenTypes.TokenNavigate:
                    return MatchNavigate();
                default:
                    // Only reached when Match is called directly on a token that IsMatch rejects;
                    // the token is not consumed, so the caller must move past it.
                    _reader.Errors.Add(_reader.GetToken(0), "Expected a valid statement.");
                    return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchDebug()
        {
            var parser = new DebugParser(_reader);
            return parser.Parse();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchConstant()
        {
            // This flag only links the ParseTools calls below and is not returned; TryMatch
            // detects failure through the reader's error list instead.
            bool error = false;
            // skip const
            ParseTools.ParseAny(_reader, ref error);
            // returns an identifier token that holds the name
            var token = _reader.GetToken(0);
            // The expected form is const name = expression; with a trailing semicolon.
            ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, "Expected identifier", out string name);

            ParseTools.ParseType(_reader, ref error, TokenTypes.TokenAssign, "Expected assign token.");

            ParseTools.ParseExpression(_reader, ref error, out IExpression expression);

            ParseTools.ParseSemicolon(_reader, ref error);

            // The token passed here is the identifier captured before ParseType moved past it, so
            // the declaration points at the name and not at the const keyword.
            return new SyntaxTree.Expressions.ConstantDeclaration(false, name, expression, token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchAssignment()
        {
            var parser = new AssignmentParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchFunctionOrArray()
        {
            // All three refined identifier kinds (function with or without parameters, and array)
            // share ArrayAssignmentParser.
            var parser = new ArrayAssignmentParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchMerge()
        {
            var parser = new MergeParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchPrune()
        {
            var parser = new PruneParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchReturn()
        {
            bool error = false;
            // The return keyword token is kept for the statement's source position.
            var token = _reader.GetToken(0);
            ParseTools.ParseAny(_reader, ref error);

            IExpression expr = null;
            // A semicolon directly after return marks a bare return and leaves ReturnExpression
            // null; otherwise an expression is parsed before the semicolon is required.
            if (_reader.GetToken(0).TokenType != TokenTypes.TokenSemicolon)
            {
                ParseTools.ParseExpression(_reader, ref error, out expr);
            }
            ParseTools.ParseSemicolon(_reader, ref error);

            return new ReturnStatement() { ReturnExpression = expr, FirstToken = token };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchTransaction()
        {
            var parser = new TransactionParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchUpdate()
        {
            var parser = new UpdateParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchNavigate()
        {
            var parser = new NavigateParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchIfElse()
        {
            var parser = new IfElseParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchSwitch()
        {
            var parser = new SwitchParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchWhile()
        {
            var parser = new WhileParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchFor()
        {
            var parser = new ForParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchVariables()
        {
            var parser = new VariableDeclarationParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchInsert()
        {
            var parser = new InsertParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchDelete()
        {
            var parser = new DeleteParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchBreak()
        {
            // Break and skip have the same shape: the keyword and then a semicolon, with no
            // operands.
            bool error = false;
            var token = _reader.GetToken(0);
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseSemicolon(_reader, ref error);
            return new BreakStatement { FirstToken = token };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchSkip()
        {
            bool error = false;
            var token = _reader.GetToken(0);
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseSemicolon(_reader, ref error);
            return new SkipStatement { FirstToken = token };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchForeach()
        {
            var parser = new ForeachParser(_reader);
            return parser.Match();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IStatement MatchServerlock()
        {
            // A fresh ServerlockParser is created for each statement; it holds only the reader, so
            // no state carries over between statements.
            var parser = new ServerlockParser(_reader);
            return parser.Match();
        }
    }
}
