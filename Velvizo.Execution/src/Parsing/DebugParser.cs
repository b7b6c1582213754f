/*
 * Parses a debug statement in two forms that share a prefix. ParseStart consumes the leading
 * keyword and '(', then Parse peeks for TokenRef. With TokenRef, ParseDebugRef expects a variable
 * name and builds a DebugRefStatement. Without it, ParseDebugIn parses an expression into a
 * DebugInStatement. Both forms end with ')' and a semicolon, and the node is returned even when
 * the error flag was set along the way.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
    internal sealed class DebugParser
    {
        public DebugParser(TokenReader reader)
        {
            _reader = reader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Velvizo.Execution.SyntaxTree.Interfaces.IStatement Parse()
        {
            bool errorFound;
            Velvizo.Execution.Lexing.IToken first;
            ParseStart(out errorFound, out first);
            // TokenRef is the only token that selects the ref form. Any other token goes to
            // ParseDebugIn.
            if (_reader.GetToken(0).TokenType == Velvizo.Execution.Lexing.TokenTypes.TokenRef)
                return ParseDebugRef(ref errorFound, first);
            return ParseDebugIn(ref errorFound, first);
        }

        /// <summary>
        /// The first token is consumed without a type check, so the caller must already have
        /// matched the keyword. It is kept as FirstToken for the node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseStart(out bool errorFound, out Velvizo.Execution.Lexing.IToken firstToken)
        {
            errorFound = false;
            firstToken = _reader.GetToken(0);
            _reader.Advance();
            ParseTools.ParseType(_reader, ref errorFound, Velvizo.Execution.Lexing.TokenTypes.TokenOpenParenthesis, "Expected '('.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseDebugIn(ref bool errorFound, Velvizo.Execution.Lexing.IToken firstToken)
        {
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression expression;
            ParseTools.ParseExpression(_reader, ref errorFound, out expression);
            ParseTools.ParseType(_reader, ref errorFound, Velvizo.Execution.Lexing.TokenTypes.TokenCloseParenthesis, "Expected ')'.");
            ParseTools.ParseSemicolon(_reader, ref errorFound);
            DebugInStatement inStatement = new DebugInStatement()
            {
                Expression = expression,
                FirstToken = firstToken
            };
            return inStatement;
        }

        /// <summary>
        /// Advance steps over the TokenRef that Parse already saw. The variable token is captured
        /// before ParseType consumes it, so it is recorded even when it is not an identifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseDebugRef(ref bool errorFound, Velvizo.Execution.Lexing.IToken firstToken)
        {
            _reader.Advance();
            Velvizo.Execution.Lexing.IToken variableToken = _reader.GetToken(0);
            ParseTools.ParseType(_reader, ref errorFound, Velvizo.Execution.Lexing.TokenTypes.TokenOperandIdentifier, "Expected variable name.");
            ParseTools.ParseType(_reader, ref errorFound, Velvizo.Execution.Lexing.TokenTypes.TokenCloseParenthesis, "Expected ')'.");
            ParseTools.ParseSemicolon(_reader, ref errorFound);
            DebugRefStatement statement = new DebugRefStatement()
            {
                FirstToken = firstToken,
                VariableToken = variableToken
            };
            return statement;
        }

        private readonly TokenReader _reader;
    }
}
