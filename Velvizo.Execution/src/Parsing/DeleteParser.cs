/*
 * Parses a delete statement into a DeleteStatement: the leading keyword, a table part from
 * TableParser, a Where clause from ConditionsParser and a closing semicolon, all read from the one
 * TokenReader.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
    internal sealed class DeleteParser
    {
        public DeleteParser(TokenReader reader)
        {
            _reader = reader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Velvizo.Execution.SyntaxTree.Statements.DeleteStatement Match()
        {
            Velvizo.Execution.Lexing.IToken first = _reader.GetToken(0);
            // The keyword is consumed without a type check, so the caller has to have matched it
            // already.
            _reader.Advance();
            bool error = false;
            TableParser tableParser = new TableParser(_reader);
            ConditionsParser conditionsParser = new ConditionsParser(_reader);
            // Object initializer assignments run in written order. The table part is therefore
            // parsed before the conditions, and LastToken is the token after the Where clause,
            // taken before the semicolon. If the table part sets error, ConditionsParser returns
            // null and Conditions stays null.
            Velvizo.Execution.SyntaxTree.Statements.DeleteStatement output = new Velvizo.Execution.SyntaxTree.Statements.DeleteStatement()
            {
                FirstToken = first,
                Table = tableParser.Match(ref error),
                Conditions = conditionsParser.Match(ref error),
                LastToken = _reader.GetToken(0),
            };
            ParseTools.ParseSemicolon(_reader, ref error);
            return output;
        }
        private readonly TokenReader _reader;
    }
}
