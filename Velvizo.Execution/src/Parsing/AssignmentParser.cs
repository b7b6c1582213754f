/*
 * Parses a statement that begins with a plain identifier and changes that variable: a simple '='
 * assignment, a compound math or concatenation assignment, or an increment or decrement.
 * TriageParse chooses the form by looking one token past the identifier. A dedicated method then
 * consumes the identifier, the operator and any right-hand expression from the shared TokenReader
 * and builds the node. Match also requires a closing semicolon. MatchWithoutSemicolon stops after
 * the assignment and leaves whatever follows to its caller.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.SyntaxTree.Statements;

namespace Velvizo.Execution.Parsing
{
    internal sealed class AssignmentParser
    {
        public AssignmentParser(TokenReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// The error flag from TriageParse is passed to ParseSemicolon, so a failed triage still
        /// reaches the semicolon check with error already set. The statement is returned either
        /// way, and it may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Velvizo.Execution.SyntaxTree.Interfaces.IStatement Match()
        {
            bool error;
            Velvizo.Execution.SyntaxTree.Interfaces.IStatement assignment = TriageParse(out error);
            ParseTools.ParseSemicolon(_reader, ref error);

            return assignment;
        }

        /// <summary>
        /// Same parse as Match without the semicolon, and the error flag is dropped. A failure
        /// shows only as a null result or as entries in _reader.Errors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Velvizo.Execution.SyntaxTree.Interfaces.IStatement MatchWithoutSemicolon()
        {
            bool error;
            Velvizo.Execution.SyntaxTree.Interfaces.IStatement assignment = TriageParse(out error);
            return assignment;
        }

        /// <summary>
        /// Chooses by GetToken(1), the token after the variable name, while the reader still sits
        /// on the name; nothing is consumed here. Example: a name followed by TokenAssignPlus
        /// selects ParseMathAssignment with Sum. Any other token is reported at offset 1, error is
        /// set, and null is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement TriageParse(out bool error)
        {
            switch (_reader.GetToken(1).TokenType)
            {
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssign:
                    return ParseEqualAssignment(out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssignConcatenate:
                    return ParseConcatenation(out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssignPlus:
                    return ParseMathAssignment(Velvizo.Execution.SyntaxTree.Expressions.BinaryMathOperation.Sum, out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssignProduct:
                    return ParseMathAssignment(Velvizo.Execution.SyntaxTree.Expressions.BinaryMathOperation.Multiply, out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssignDivision:
                    return ParseMathAssignment(Velvizo.Execution.SyntaxTree.Expressions.BinaryMathOperation.Divide, out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssignMinus:
                    return ParseMathAssignment(Velvizo.Execution.SyntaxTree.Expressions.BinaryMathOperation.Subtract, out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenAssignModulus:
                    return ParseMathAssignment(Velvizo.Execution.SyntaxTree.Expressions.BinaryMathOperation.Modulus, out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenIncrement:
                    return ParseIncrement(out error);
                case Velvizo.Execution.Lexing.TokenTypes.TokenDecrement:
                    return ParseDecrement(out error);
            }
            error = true;
            _reader.Errors.Add(_reader.GetToken(1), "Expected an assignment token.");
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseEqualAssignment(out bool error)
        {
            Velvizo.Execution.SyntaxTree.Interfaces.IStatement statement = ParseRegularCase(out error);
            return statement;
        }

        /// <summary>
        /// Consumes the identifier and the TokenAssign token, then parses the value. An Assignment
        /// node is created only when ParseExpression reports success, so a bad right-hand side
        /// makes this method return null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseRegularCase(out bool error)
        {
            Velvizo.Execution.SyntaxTree.Interfaces.IStatement statement = null;
            error = false;
            Velvizo.Execution.Lexing.IToken firstToken = _reader.GetToken(0);
            string name;
            ParseVariable(ref error, out name);
            ParseTools.ParseType(_reader, ref error, Velvizo.Execution.Lexing.TokenTypes.TokenAssign, "Expected '='.");
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression value;
            if (ParseTools.ParseExpression(_reader, ref error, out value))
            {
                statement = new Assignment()
                {
                    Expression = value,
                    FirstToken = firstToken
                };
            }
            return statement;
        }

        /// <summary>
        /// TriageParse has already identified the operator token, so ParseAny just steps over it.
        /// Operation records which arithmetic to apply; a modulus assignment gets Modulus. Unlike
        /// ParseRegularCase, this method builds and returns the MathAssignment node even when a
        /// step failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseMathAssignment(Velvizo.Execution.SyntaxTree.Expressions.BinaryMathOperation operation, out bool error)
        {
            error = false;
            Velvizo.Execution.Lexing.IToken firstToken = _reader.GetToken(0);
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression exRight;
            string name;
            ParseVariable(ref error, out name);
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseExpression(_reader, ref error, out exRight);
            MathAssignment assignment = new MathAssignment()
            {
                Operation = operation,
                RightSide = exRight,
                FirstToken = firstToken
            };
            return assignment;
        }

        /// <summary>
        /// Requires the current token to be an identifier and passes its text out through name. A
        /// mismatch goes through ParseType with the message shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseVariable(ref bool error, out string name)
        {
            ParseTools.ParseType(_reader, ref error, Velvizo.Execution.Lexing.TokenTypes.TokenOperandIdentifier, "Expected an identifier.", out name);
        }

        /// <summary>
        /// Same shape as the math form: the identifier, a skip over the operator TriageParse
        /// already checked, then the right-hand expression. The ConcatenationAssignment is built
        /// regardless of errors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseConcatenation(out bool error)
        {
            error = false;
            Velvizo.Execution.Lexing.IToken firstToken = _reader.GetToken(0);
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression value;
            string name;
            ParseVariable(ref error, out name);
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseExpression(_reader, ref error, out value);
            Velvizo.Execution.SyntaxTree.Statements.ConcatenationAssignment statement = new Velvizo.Execution.SyntaxTree.Statements.ConcatenationAssignment()
            {
                RightSide = value,
                FirstToken = firstToken
            };
            return statement;
        }

        /// <summary>
        /// Consumes only the identifier and the increment token. No expression follows, and any
        /// semicolon is left for Match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseIncrement(out bool error)
        {
            error = false;
            Velvizo.Execution.Lexing.IToken firstToken = _reader.GetToken(0);
            string name;
            ParseVariable(ref error, out name);
            ParseTools.ParseAny(_reader, ref error);
            Velvizo.Execution.SyntaxTree.Statements.Increment statement = new Velvizo.Execution.SyntaxTree.Statements.Increment()
            {
                FirstToken = firstToken
            };
            return statement;
        }

        /// <summary>
        /// Mirrors ParseIncrement but builds a Decrement node; the node type is the only
        /// difference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseDecrement(out bool error)
        {
            error = false;
            Velvizo.Execution.Lexing.IToken firstToken = _reader.GetToken(0);
            string name;
            ParseVariable(ref error, out name);
            ParseTools.ParseAny(_reader, ref error);
            Velvizo.Execution.SyntaxTree.Statements.Decrement statement = new Velvizo.Execution.SyntaxTree.Statements.Decrement()
            {
                FirstToken = firstToken
            };
            return statement;
        }

        private readonly TokenReader _reader;
    }
}
