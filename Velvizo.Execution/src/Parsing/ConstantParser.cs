/*
 * Recognises constant declarations, optionally marked public, and parses them into
 * ConstantDeclaration nodes; it also converts literal tokens into Cell values. IsMatch peeks up to
 * two tokens ahead, and TryMatch uses it as a gate before Match consumes the declaration.
 * GetLiteralValue is a separate helper that types a literal by its token.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    internal sealed class ConstantParser
    {
        /// <summary>
        /// Looks ahead without consuming. It returns true for TokenConst at offset 0, or for
        /// TokenPublic at offset 0 followed by TokenConst at offset 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMatch(TokenReader reader)
        {
            Lexing.TokenTypes first = reader.GetToken(0).TokenType;
            if (first == Lexing.TokenTypes.TokenConst)
                return true;
            if (first == Lexing.TokenTypes.TokenPublic && reader.GetToken(1).TokenType == Lexing.TokenTypes.TokenConst)
                return true;
            return false;
        }

        /// <summary>
        /// The result only says the prefix matched. For a malformed declaration it still returns
        /// true, with constant null, because Match yields null after skipping the statement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryMatch(TokenReader reader, out ConstantDeclaration constant)
        {
            if (!IsMatch(reader))
            {
                constant = null;
                return false;
            }
            else
            {
                constant = Match(reader);
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ConstantDeclaration Match(TokenReader reader)
        {
            bool error = false;
            bool isPublic;
            ParseTools.ParseOptionalType(reader, Lexing.TokenTypes.TokenPublic, out isPublic);
            // Consumes the const token that IsMatch already confirmed, once any public token has
            // been taken.
            ParseTools.ParseAny(reader, ref error);
            // first is the name token, not the keyword, and it is stored on the declaration.
            Lexing.IToken first = reader.GetToken(0);
            string name;
            ParseTools.ParseType(reader, ref error, Lexing.TokenTypes.TokenOperandIdentifier, "Expected an identifier.", out name);
            ParseTools.ParseType(reader, ref error, Lexing.TokenTypes.TokenAssign, "Expected '='.");
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression value;
            ParseTools.ParseExpression(reader, ref error, out value);
            ParseTools.ParseSemicolon(reader, ref error);
            // On any failure the rest of the statement is skipped and no node is produced.
            if (error)
            {
                ParseTools.SkipCurrentStatement(reader);
                return null;
            }
            return new ConstantDeclaration(isPublic, name, value, first);
        }

        /// <summary>
        /// A number token without a dot becomes an int Cell, and one with a dot becomes a decimal
        /// Cell, so 42 is int and 3.5 is decimal. Every other token type is stored as a string Cell
        /// built from its raw text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Velvizo.Extensibility.Operation.Cell GetLiteralValue(Velvizo.Execution.Lexing.IToken token)
        {
            if (token.TokenType == Lexing.TokenTypes.TokenLiteralNumber)
            {
                if (token.Text.IndexOf('.') == -1)
                    return Velvizo.Extensibility.Operation.Cell.FromStoredString(Velvizo.Extensibility.Operation.CellDataTypeEnum.DataTypeInt, token.Text);
                else
                    return Velvizo.Extensibility.Operation.Cell.FromStoredString(Velvizo.Extensibility.Operation.CellDataTypeEnum.DataTypeDecimal, token.Text);
            }
            else
                return Velvizo.Extensibility.Operation.Cell.FromStoredString(Velvizo.Extensibility.Operation.CellDataTypeEnum.DataTypeString, token.Text);
        }
    }
}
