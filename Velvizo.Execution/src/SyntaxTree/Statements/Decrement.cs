/*
 * Syntax node for decrementing a variable, compiled by reusing the increment path.
 */
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class Decrement : IStatement
    {
        private IToken _firstToken;
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // Passes -1 as the amount to the static Increment.CompileStatement, so decrement
            // follows the same compile path as increment.
            return Increment.CompileStatement(context, this.FirstToken, -1);
        }
    }
}
