/*
 * Syntax node for a 'debugin' statement that compiles its expression and wraps it in a
 * CompiledDebugIn.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// Represents a 'debugin' statement.
    /// </summary>
    public sealed class DebugInStatement : IStatement
    {
        private IToken _firstToken;    
        private IExpression _expression;

        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public IExpression Expression { get { return _expression; } set { _expression = value; } }

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // Expression is compiled on each call with no null check, so a node whose Expression
            // was never set cannot compile.
            return new CompiledDebugIn(){ Expression = Expression.CompileExpression(context)};
        }
    }
}
