/*
 * Parses a Where clause into WhereEntries: the keyword, then one or more comma-separated
 * conditions, each made of a field name, a comparison operator and a value expression. Match runs
 * the loop and owns the result, and ParseCondition appends each entry. ParseConditionTable reads
 * one condition, and ParseOperator turns the comparison token into a CursorConditionOperator. The
 * shared error flag both gates the work and decides the outcome: any failure makes Match return
 * null instead of a partial list.
 */
using Velvizo.Database.Operation;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    internal sealed class ConditionsParser
    {
        public ConditionsParser(TokenReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Returns null straight away, without touching the reader, when the caller's flag is
        /// already set. Example: TokenWhere, a field, TokenMoreEqual and a value, then a comma and
        /// a second condition, gives two entries; the first has EqualOrHigher.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Velvizo.Execution.SyntaxTree.Statements.WhereEntries Match(ref bool error)
        {
            Velvizo.Execution.SyntaxTree.Statements.WhereEntries whereEntries = null;
            if (!error)
            {
                whereEntries = new Velvizo.Execution.SyntaxTree.Statements.WhereEntries();
                ParseTools.ParseType(_reader, ref error, Velvizo.Execution.Lexing.TokenTypes.TokenWhere, "Expected 'Where'.");
                ParseCondition(ref error, whereEntries);
                // Each comma starts another condition. The loop ends at the first token that is
                // not a comma and leaves that token for the caller.
                while (_reader.GetToken(0).TokenType == Velvizo.Execution.Lexing.TokenTypes.TokenComma)
                {
                    _reader.Advance();
                    ParseCondition(ref error, whereEntries);
                }
                // Entries parsed before a failure are discarded along with the list, so callers
                // get either the full clause or null.
                if (error)
                {
                    whereEntries = null;
                }
            }
            return whereEntries;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseCondition(ref bool error, Velvizo.Execution.SyntaxTree.Statements.WhereEntries entries)
        {
            Velvizo.Execution.SyntaxTree.Statements.WhereEntry entry = ParseConditionTable(ref error);
            if (entry != null)
            {
                entries.Entries.Add(entry);
            }
        }

        /// <summary>
        /// The field token is captured before ParseType consumes it, so the entry can point back to
        /// where the field appeared. A WhereEntry is built even after a failure; Match then drops
        /// it by nulling the whole list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Statements.WhereEntry ParseConditionTable(ref bool error)
        {
            Velvizo.Execution.Lexing.IToken fieldToken = _reader.GetToken(0);
            string fieldName;
            CursorConditionOperator conditionOperator;
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression value;
            ParseTools.ParseType(_reader, ref error, Velvizo.Execution.Lexing.TokenTypes.TokenOperandIdentifier, "Expected a field name.", out fieldName);
            conditionOperator = ParseOperator(ref error);
            ParseTools.ParseExpression(_reader, ref error, out value);
            Velvizo.Execution.SyntaxTree.Statements.WhereEntry entry = new Velvizo.Execution.SyntaxTree.Statements.WhereEntry()
            {
                FieldToken = fieldToken,
                FieldName = fieldName,
                Operator = conditionOperator,
                Value = value
            };
            return entry;
        }

        /// <summary>
        /// When error is already set, this returns Equal as a placeholder without consuming
        /// anything. Each recognised token is consumed and mapped, and both TokenEqualTo and
        /// TokenAssign give Equal, so either token works in a condition. Any other token is
        /// reported in place, error is set, and Equal is returned only as a filler value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Database.Operation.CursorConditionOperator ParseOperator(ref bool error)
        {
            if (error) return CursorConditionOperator.Equal;
            switch (_reader.GetToken(0).TokenType)
            {
                case Velvizo.Execution.Lexing.TokenTypes.TokenLessThan:
                    _reader.Advance();
                    return CursorConditionOperator.Lower;
                case Velvizo.Execution.Lexing.TokenTypes.TokenLessEqual:
                    _reader.Advance();
                    return CursorConditionOperator.LowerOrEqual;
                case Velvizo.Execution.Lexing.TokenTypes.TokenEqualTo:
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssign:
                    _reader.Advance();
                    return CursorConditionOperator.Equal;
                case Velvizo.Execution.Lexing.TokenTypes.TokenMoreEqual:
                    _reader.Advance();
                    return CursorConditionOperator.EqualOrHigher;
                case Velvizo.Execution.Lexing.TokenTypes.TokenMoreThan:
                    _reader.Advance();
                    return CursorConditionOperator.Higher;
                case Velvizo.Execution.Lexing.TokenTypes.TokenDifferent:
                    _reader.Advance();
                    return CursorConditionOperator.Different;
                case Velvizo.Execution.Lexing.TokenTypes.TokenLike:
                    _reader.Advance();
                    return CursorConditionOperator.Like;
                default:
                    _reader.Errors.Add(_reader.GetToken(0), "Expected a comparison operator.");
                    error = true;
                    return CursorConditionOperator.Equal;
            }
        }

        private readonly TokenReader _reader;
    }
}
