/*
 * Syntax node for appending an expression to a variable in place, rewritten at compile time as an
 * ordinary assignment whose value is a concatenation of the variable's current value and the right
 * side.
 */
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Expressions;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class ConcatenationAssignment : IStatement
    {
        private IToken _firstToken;
        private IExpression _rightSide;
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public IExpression RightSide { get { return _rightSide; } set { _rightSide = value; } }
        
        /// <summary>
        /// FirstToken is compiled twice: once by SetterCompiler as the write target and once
        /// wrapped in a SingleIdentifier as a read, so the same variable is both source and
        /// destination. The read value goes in as the first operand of CompiledConcatenation and
        /// RightSide as the second, so the operands stay in that order.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            //deploy setter
            var setter = SetterCompiler.Compile(context, FirstToken);
            //prepare the source expression
            var source = new SingleIdentifier(FirstToken).CompileExpression(context);
            //deploy expression
            var expression = RightSide.CompileExpression(context);
            //concatenate the two expressions
            var concatenation = new CompiledConcatenation(source, expression);
            return new CompiledAssignment(setter, concatenation);
        }
    }
}
