/*
 * Parses a braced block. It records the opening token, requires '{', collects statements from a
 * StatementParser until it stops matching, then records the closing token and requires '}'.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.Parsing
{
    internal sealed class BlockParser
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IBlock Parse(TokenReader reader, ref bool errorFound)
        {
            StatementParser statements = new StatementParser(reader);
            Block block = new Block()
            {
                OpeningToken = reader.GetToken(0)
            };
            ParseTools.ParseType(reader, ref errorFound, TokenTypes.TokenOpenBlock, "Expected a '{'.");
            IStatement statement;
            // A false result from TryMatch ends the block. A true result with a null statement is
            // skipped rather than stored, so Statements holds only nodes. In this method, only the
            // two brace checks set errorFound.
            while (statements.TryMatch(out statement))
            {
                if (statement != null)
                    block.Statements.Add(statement);
            }
            Lexing.IToken token = reader.GetToken(0);
            block.ClosingToken = token;
            ParseTools.ParseType(reader, ref errorFound, TokenTypes.TokenCloseBlock, "Expected a '}'.");
            return block;
        }
    }
}
