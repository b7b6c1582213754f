/*
 * Syntax node for assigning an expression to a variable, compiled into a CompiledAssignment from a
 * setter and a compiled value.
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
    internal sealed class Assignment : IStatement
    {
        private IToken _firstToken;
        private IExpression _expression;
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public IExpression Expression { get { return _expression; } set { _expression = value; } }
        /// <summary>
        /// The target is resolved from FirstToken alone, so that token must be the assigned
        /// variable's name. The setter is compiled before the right-hand expression, and both use
        /// the same context.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            //deploy setter
            var setter = SetterCompiler.Compile(context, FirstToken);
            //deploy expression
            var expression = Expression.CompileExpression(context);
            return new CompiledAssignment(setter, expression);
        }
    }   
}
