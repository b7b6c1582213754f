using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary> Represents a server lock statement</summary>
    public sealed class ServerLockStatement : IBlockStatement, IStatement
    {
    #region Fields

        /// <summary>
        /// Token where the statement begins, used as the position for compile errors.
        /// </summary>
        private IToken firstToken;
        private IExpression expression;
        private IBlock mainBlock, optionalFailBlock;

    #endregion

    #region Properties

        public IToken FirstToken
        {
            get { return firstToken; }
            set { firstToken = value; }
        }

        public IExpression Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        /// <summary> Main block is executed only if it can obtain the
        /// server lock</summary> 
        public IBlock MainBlock
        {
            get { return mainBlock; }
            set { mainBlock = value; }
        }

        /// <summary> If there is a fail block, it is executed only
        /// if it cannot get the server lock</summary>
        public IBlock OptionalFailBlock
        {
            get { return optionalFailBlock; }
            set { optionalFailBlock = value; }
        }

    #endregion

    #region IStatement Members    

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // ServerlockCompiler produces the compiled form of both blocks; it relies on
            // ListBlocks and these properties staying consistent.
            Compiling.Compilers.ServerlockCompiler c = new Compiling.Compilers.ServerlockCompiler(context, this);
            return c.Compile();
        }

    #endregion

    #region IBlockStatement Members        

        /// <summary>
        /// Main block always comes first, even if null; the fail block is yielded second and only
        /// when present, so callers get one or two blocks.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IBlock> ListBlocks()
        {
            yield return MainBlock;
            if (OptionalFailBlock != null)
                yield return OptionalFailBlock;
        }

    #endregion
    }
}
