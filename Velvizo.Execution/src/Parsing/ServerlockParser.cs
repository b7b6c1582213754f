/*
 * Parses a serverlock statement: the keyword, a lock expression and a main block, then an optional
 * second block introduced by a fail token, all packed into a ServerLockStatement. One local error
 * flag is threaded through every ParseTools and BlockParser call.
 */
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    internal sealed class ServerlockParser
    {
        private readonly TokenReader _reader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServerlockParser(TokenReader reader)
        {
            _reader = reader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IStatement Match()
        {
            bool error = false;
            // The keyword token is captured before ParseAny skips it, so the statement can point
            // back to its source position.
            var first = _reader.GetToken(0);
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseExpression(_reader, ref error, out IExpression expression);
            var mainBlock = BlockParser.Parse(_reader, ref error);
            // Stays null unless a fail token follows, so consumers must treat a null fail block as
            // absent.
            IBlock optionalFailBlock = null;
            // Optional "fail" block
            if (!error && _reader.GetToken(0).TokenType == Lexing.TokenTypes.TokenFail)
            {
                ParseTools.ParseAny(_reader, ref error);
                optionalFailBlock = BlockParser.Parse(_reader, ref error);
            }
            return new ServerLockStatement()
            {
                Expression = expression,
                MainBlock = mainBlock,
                OptionalFailBlock = optionalFailBlock,
                FirstToken = first
            };
        }
    }
}
