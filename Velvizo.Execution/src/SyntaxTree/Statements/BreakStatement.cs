/*
 * Syntax node for a 'break' that keeps only its first token and compiles through a BreakCompiler
 * built from the context and itself.
 */
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// Represents a 'break' statement.
    /// </summary>
    public sealed class BreakStatement : IStatement
    {
        private IToken _firstToken;

        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }

        /// <summary>
        /// The node carries no loop reference, so whatever BreakCompiler needs about the enclosing
        /// loop must come from the context.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            BreakCompiler compiler = new BreakCompiler(context, this);
            return compiler.Compile();
        }
    }
}
