/*
 * Syntax-tree node for a prune statement: it holds its first token and the function call it
 * applies to, and compiling hands the node to a fresh PruneCompiler whose output becomes the
 * compiled statement.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    using Compiling.Compilers;

    /// <summary> This is a statement of the form 'prune function(params)'</summary>
    internal sealed class PruneStatement : IStatement
    {
    #region Fields

        private IToken firstToken;
        /// <summary>
        /// Typed as FunctionCall rather than IExpression, so only a function-call expression can be
        /// stored here.
        /// </summary>
        private FunctionCall arrayExpression;

    #endregion

    #region Properties

        public IToken FirstToken
        {
            get { return firstToken; }
            set { firstToken = value; }
        }

        public FunctionCall ArrayExpression
        {
            get { return arrayExpression; }
            set { arrayExpression = value; }
        }

    #endregion

    #region IStatement Members    

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // A new compiler is built on each call, taking the context first and this node second.
            PruneCompiler c = new PruneCompiler(context, this);
            return c.Compile();
        }

    #endregion
    }
}
