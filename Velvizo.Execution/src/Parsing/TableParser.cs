/*
 * Parses a table reference of the form: an optional (ref name), a record variable, the keyword in
 * and a table identifier. The pieces are returned as a TableNode. The caller's error flag is
 * threaded through every step, and each token is captured before the ParseType call that checks
 * it, so the node refers to the source tokens.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    internal sealed class TableParser
    {
        private readonly TokenReader _reader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TableParser(TokenReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Returns all parsed data as a table node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TableNode Match(ref bool error)
        {
            // The optional part is only consumed when the current token is an open parenthesis;
            // otherwise both outputs stay null.
            ParseOptionalVariable(ref error, out string optionalVariableName, out IToken optionalVariableToken);
            IToken recordVariable = ParseRecordVariable(ref error);
            ParseTools.ParseType(_reader, ref error, TokenTypes.TokenIn, "Expected operand 'in'");
            // The table token is read before ParseType moves past it, so TableToken is the
            // identifier itself.
            var tableToken = _reader.GetToken(0);

            ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, "Expected table identifier", out string tableIdentifier);
            return new TableNode()
            {
                TableToken = tableToken,
                TableIdentifier = tableIdentifier,
                OptionalVariableName = optionalVariableName,
                VariableNameToken = optionalVariableToken,
                CursorToken = recordVariable
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IToken ParseRecordVariable(ref bool error)
        {
            var recordVariable = _reader.GetToken(0);
            ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, "Expected record variable identifier");

            // A name starting with % is rejected as a record variable and sets the flag directly,
            // in addition to any ParseType error; null text is treated as empty.
            if ((recordVariable.Text ?? "").StartsWith("%"))
            {
                error = true;
                _reader.Errors.Add(recordVariable, "Expected record variable identifier");
            }

            return recordVariable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseOptionalVariable(ref bool error, out string variableName, out IToken variableToken)
        {
            variableName = null;
            variableToken = null;

            if (_reader.GetToken(0).TokenType == TokenTypes.TokenOpenParenthesis)
            {
                // Advance skips the parenthesis checked just above, so it needs no ParseType call.
                _reader.Advance();
                ParseTools.ParseType(_reader, ref error, TokenTypes.TokenRef, "Expected 'ref' keyword");
                // The variable token is captured before its identifier is consumed, so
                // VariableNameToken points at the name after ref.
                variableToken = _reader.GetToken(0);
                ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, "Expected variable identifier", out variableName);
                ParseTools.ParseType(_reader, ref error, TokenTypes.TokenCloseParenthesis, "Expected ')'");
            }
        }
    }
}
