/*
 * Syntax node for incrementing an array element by an integer: it keeps the first token, the
 * element access as a FunctionCall and the constant. It compiles by passing itself, with the
 * context, to ArrayIncrementCompiler.
 */
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.SyntaxTree.Expressions;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class ArrayIncrement : IStatement
    {
        private IToken _firstToken;
        private FunctionCall _arrayExpression;
        /// <summary>
        /// The integer carried to ArrayIncrementCompiler along with the element access.
        /// </summary>
        private int _constant;
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public FunctionCall ArrayExpression { get { return _arrayExpression; } set { _arrayExpression = value; } }
        public int Constant { get { return _constant; } set { _constant = value; } }

        /// <summary>
        /// Nothing is checked or computed here; the compiler receives the whole node, including
        /// Constant.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            //compile the array incrementation compiler
            ArrayIncrementCompiler compiler = new ArrayIncrementCompiler(context, this);
            return compiler.Compile();
        }
    }
}
