/*
 * Syntax-tree node for a return statement, holding its first token and the returned expression;
 * compiling delegates to a new ReturnCompiler and passes its result straight back.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary> This is a return statement. Example: 'return 2'</summary>
    public sealed class ReturnStatement : IStatement
    {
    #region Fields

        private IToken firstToken;
        private IExpression returnExpression;

    #endregion

    #region Properties

        public IToken FirstToken
        {
            get { return firstToken; }
            set { firstToken = value; }
        }

        public IExpression ReturnExpression
        {
            get { return returnExpression; }
            set { returnExpression = value; }
        }

    #endregion

    #region IStatement Members    

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // ReturnCompiler takes the node first and the context second, the reverse of the order
            // PruneCompiler uses.
            Compiling.Compilers.ReturnCompiler c = new Compiling.Compilers.ReturnCompiler(this, context);
            return c.Compile();
        }

    #endregion
    }
}
