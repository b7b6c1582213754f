/*
 * Parses a statement that starts with a call-or-index expression and turns it into one of three
 * nodes: a ProcedureCall when a semicolon follows, an ArrayIncrement when an increment or
 * decrement token follows, or an ArrayAssignment when an assignment operator follows. Match drives
 * everything. It parses the leading expression through ParseTools, requires that expression to be
 * a FunctionCall, then peeks at the next token to choose a path. Every helper works on the one
 * TokenReader, so each starts at whatever token the previous step left current. Problems are
 * logged in _reader.Errors alongside the ref error flag passed between the steps.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Parsing
{
    internal sealed class ArrayAssignmentParser
    {
        public ArrayAssignmentParser(TokenReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Called when the token after the expression is a semicolon, and Advance consumes that
        /// semicolon. The FunctionCall cast gives the parsed call because Match has already
        /// rejected every other expression type. When IsArray is set, the expression is an array
        /// access rather than a call, so an error is logged and null is returned. The error flag is
        /// not part of this path, so the caller sees only the null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement MatchProcedureCall(Velvizo.Execution.Lexing.IToken first, Velvizo.Execution.SyntaxTree.Interfaces.IExpression arrayExpression)
        {
            _reader.Advance();

            if ((arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall).IsArray)
            {
                _reader.Errors.Add(first, "Expected procedure call, got array.");
                return null;
            }
            else
            {
                Velvizo.Execution.SyntaxTree.Statements.ProcedureCall procedureCall = new Velvizo.Execution.SyntaxTree.Statements.ProcedureCall()
                {
                    FirstToken = first,
                    ArrayExpression = arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall
                };
                return procedureCall;
            }
        }

        /// <summary>
        /// Runs with the current token expected to be an assignment operator. ParseOperator maps
        /// and consumes that operator, then the right-hand expression and the closing semicolon are
        /// parsed. The ArrayAssignment node is built and returned whatever the error flag holds, so
        /// a failure shows in the flag and the reader's errors, not as a null result. Example: if
        /// the operator token is TokenAssignPlus, AssignType becomes AssignPlus and Value holds the
        /// parsed right side.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement ParseArrayAssignment(ref bool error, Velvizo.Execution.Lexing.IToken first, Velvizo.Execution.SyntaxTree.Interfaces.IExpression arrayExpression)
        {
            Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes assignType;
            ParseOperator(ref error, out assignType);
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression value;
            ParseTools.ParseExpression(_reader, ref error, out value);
            ParseTools.ParseSemicolon(_reader, ref error);
            Velvizo.Execution.SyntaxTree.Statements.ArrayAssignment assignment = new Velvizo.Execution.SyntaxTree.Statements.ArrayAssignment()
            {
                ArrayExpression = arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall,
                AssignType = assignType,
                FirstToken = first,
                Value = value
            };
            return assignment;
        }

        /// <summary>
        /// constant carries the step size: Match passes 1 for TokenIncrement and -1 for
        /// TokenDecrement. ParseAny consumes that operator token without re-checking its type,
        /// since Match already did, and then a semicolon must follow. The node is returned even if
        /// CheckParameters set error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Interfaces.IStatement MatchArrayIncrement(ref bool error, Velvizo.Execution.Lexing.IToken first, int constant, Velvizo.Execution.SyntaxTree.Interfaces.IExpression arrayExpression)
        {
            ParseTools.ParseAny(_reader, ref error);
            ParseTools.ParseSemicolon(_reader, ref error);
            Velvizo.Execution.SyntaxTree.Statements.ArrayIncrement increment = new Velvizo.Execution.SyntaxTree.Statements.ArrayIncrement()
            {
                ArrayExpression = arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall,
                FirstToken = first,
                Constant = constant
            };
            return increment;
        }

        /// <summary>
        /// Only a FunctionCall can be the target of this statement. Any other expression sets error
        /// and logs the message at the statement's first token, which makes Match return null
        /// before it looks at the operator. A null arrayExpression also fails the is test and lands
        /// in this branch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckExpressionType(ref bool error, Velvizo.Execution.Lexing.IToken first, Velvizo.Execution.SyntaxTree.Interfaces.IExpression arrayExpression)
        {
            if (!(arrayExpression is Velvizo.Execution.SyntaxTree.Expressions.FunctionCall))
            {
                error = true;
                _reader.Errors.Add(first, "Expected array, got expression.");
            }
        }

        /// <summary>
        /// Walks every parameter of the call and flags each RefOutParameter. If several dimensions
        /// carry ref or out modifiers, each one gets its own error at its own token. It does
        /// nothing once error is already set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckParameters(ref bool error, Velvizo.Execution.SyntaxTree.Expressions.FunctionCall call)
        {
            if (!error)
            {
                foreach (Velvizo.Execution.SyntaxTree.Interfaces.IExpression expression in call.Parameters)
                {
                    Velvizo.Execution.SyntaxTree.Expressions.RefOutParameter outParameter = expression as Velvizo.Execution.SyntaxTree.Expressions.RefOutParameter;
                    if (outParameter != null)
                    {
                        _reader.Errors.Add(outParameter.FirstToken, "Array dimensions can't use Out or Ref modifiers.");
                        error = true;
                    }
                }
            }
        }

        /// <summary>
        /// If an earlier step failed, this returns AssignNone without reading, consuming or
        /// reporting anything, so no second error is logged here for the same statement. Otherwise
        /// GetAssignmentType maps the current token. A recognised operator is consumed; an
        /// unrecognised one is reported at that token and left in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseOperator(ref bool error, out Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes type)
        {
            if (error)
            {
                type = Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignNone;
                return;
            }
            type = GetAssignmentType();
            if (type == Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignNone)
            {
                error = true;
                _reader.Errors.Add(_reader.GetToken(0), "Expected an assignment operator.");
            }
            else
            {
                _reader.Advance();
            }
        }

        /// <summary>
        /// Peeks at the current token without consuming it and maps each of the seven
        /// assignment-operator token types to its AssignmentTypes value; TokenAssignProduct gives
        /// AssignMultiply and TokenAssignDivision gives AssignDivide. Any other token, a semicolon
        /// included, gives AssignNone, which ParseOperator treats as an error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes GetAssignmentType()
        {
            switch (_reader.GetToken(0).TokenType)
            {
                case TokenTypes.TokenAssign:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignEqual;
                    }
                case TokenTypes.TokenAssignConcatenate:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignConcatenate;
                    }
                case TokenTypes.TokenAssignPlus:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignPlus;
                    }
                case TokenTypes.TokenAssignMinus:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignMinus;
                    }
                case TokenTypes.TokenAssignProduct:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignMultiply;
                    }
                case TokenTypes.TokenAssignDivision:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignDivide;
                    }
                case TokenTypes.TokenAssignModulus:
                    {
                        return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignModulo;
                    }
            }
            return Velvizo.Execution.SyntaxTree.Statements.AssignmentTypes.AssignNone;
        }

        /// <summary>
        /// Expects the reader on the first token of the statement. That token is kept as FirstToken
        /// for every node and error built below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Velvizo.Execution.SyntaxTree.Interfaces.IStatement Match()
        {
            bool error = false; ;
            Velvizo.Execution.Lexing.IToken first = _reader.GetToken(0);
            Velvizo.Execution.SyntaxTree.Interfaces.IExpression arrayExpression;
            ParseTools.ParseExpression(_reader, ref error, out arrayExpression);
            CheckExpressionType(ref error, first, arrayExpression);
            // This is read after the expression has been parsed, so it is the token that follows
            // the expression. On error the method returns null without consuming it.
            Velvizo.Execution.Lexing.IToken opToken = _reader.GetToken(0);
            if (error) return null;
            // Dispatch order: a semicolon means a bare call, increment or decrement tokens mean a
            // step of +1 or -1, and anything else is taken to be an assignment operator, which
            // ParseOperator then validates.
            if (opToken.TokenType == TokenTypes.TokenSemicolon)
                return MatchProcedureCall(first, arrayExpression);
            if (opToken.TokenType == TokenTypes.TokenIncrement)
            {
                // The cast yields the parsed FunctionCall because CheckExpressionType has already
                // passed for this expression.
                CheckParameters(ref error, arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall);
                return MatchArrayIncrement(ref error, first, 1, arrayExpression);
            }
            if (opToken.TokenType == TokenTypes.TokenDecrement)
            {
                CheckParameters(ref error, arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall);
                return MatchArrayIncrement(ref error, first, -1, arrayExpression);
            }
            // Parameter checks run for increments and assignments but not for the semicolon path
            // above, so ref or out dimensions are rejected only when the array is a target.
            CheckParameters(ref error, arrayExpression as Velvizo.Execution.SyntaxTree.Expressions.FunctionCall);
            return ParseArrayAssignment(ref error, first, arrayExpression);
        }

        private readonly TokenReader _reader;
    }
}
