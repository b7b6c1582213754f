/*
 * Syntax node for storing a value into an array element: it holds the statement's first token, the
 * element access parsed as a FunctionCall, the kind of assignment and the value expression. It
 * compiles by handing itself to ArrayAssignmentCompiler, which receives these properties through
 * the node.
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
    /// <summary>
    /// All four members are plain settable properties, so the parser fills them after construction.
    /// </summary>
    internal sealed class ArrayAssignment : IStatement
    {
        private IToken _firstToken;
        private FunctionCall _arrayExpression;
        private AssignmentTypes _assignType;
        private IExpression _value;
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public FunctionCall ArrayExpression { get { return _arrayExpression; } set { _arrayExpression = value; } }
        public AssignmentTypes AssignType { get { return _assignType; } set { _assignType = value; } }
        public IExpression Value { get { return _value; } set { _value = value; } }

        /// <summary>
        /// A new compiler is built on each call, so no compiled state is cached on the node between
        /// compilations.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            //compile the array assignment compiler
            ArrayAssignmentCompiler compiler = new ArrayAssignmentCompiler(context, this);
            return compiler.Compile();
        }
    }
}
