/*
 * Parses a switch statement in a fixed order: the switch keyword and its expression, one or more
 * case rows, then a required default block. A single error flag is passed by reference through
 * every step. Once the flag is set the case loops stop, but the default step still runs and may
 * add further errors. Each case row collects comma-separated expressions and a block, and rows are
 * appended to the statement in source order.
 */
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;
using static Velvizo.Execution.SyntaxTree.Statements.SwitchStatement;

namespace Velvizo.Execution.Parsing
{
    internal sealed class SwitchParser
    {
        private readonly TokenReader _reader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SwitchParser(TokenReader reader)
        {
            _reader = reader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IStatement Match()
        {
            bool error = false;
            // The statement node is created even if the header failed, so the later steps always
            // have a target to fill.
            var statement = ParseHeader(ref error);

            ParseCaseList(ref error, statement);

            ParseDefault(ref error, statement);
            return statement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SwitchStatement ParseHeader(ref bool error)
        {
            ParseTools.ParseType(_reader, ref error, Lexing.TokenTypes.TokenSwitch, "Expected 'switch'");
            ParseTools.ParseExpression(_reader, ref error, out IExpression expression);
            return new SwitchStatement()
            {
                SwitchExpression = expression
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseCaseList(ref bool error, SwitchStatement statement)
        {
            var token = _reader.GetToken(0);
            // A missing first case adds an error but does not set the flag, so parsing still goes
            // on to the default label.
            if (token.TokenType != Lexing.TokenTypes.TokenCase)
            {
                _reader.Errors.Add(token, "Expected at least one case");
            }
            while (!error && token.TokenType == Lexing.TokenTypes.TokenCase)
            {
                ParseCase(ref error, statement);
                token = _reader.GetToken(0);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseCase(ref bool error, SwitchStatement statement)
        {
            // The row token is the case keyword, captured before ParseAny skips it.
            var row = new SwitchRow() { Token = _reader.GetToken(0) };
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseExpression(_reader, ref error, out IExpression expression);
            // An expression that failed to parse is not stored, so a row can end up with fewer
            // expressions than were written, or none.
            if (!error)
            {
                row.Expressions.Add(expression);
            }

            // For example, case 1, 2, 3 gives one row holding three expressions, with one shared
            // block after them.
            while (!error && _reader.GetToken(0).TokenType == Lexing.TokenTypes.TokenComma)
            {
                ParseTools.ParseAny(_reader, ref error);
                ParseTools.ParseExpression(_reader, ref error, out expression);
                if (!error)
                {
                    row.Expressions.Add(expression);
                }
            }

            row.Block = BlockParser.Parse(_reader, ref error);
            statement.Entries.Add(row);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseDefault(ref bool error, SwitchStatement statement)
        {
            // The default label is required; unlike a missing case, its absence is reported
            // through ParseType with the flag.
            ParseTools.ParseType(_reader, ref error, Lexing.TokenTypes.TokenDefault, "Expected 'default' label");
            statement.Default = BlockParser.Parse(_reader, ref error);
        }
    }
}
