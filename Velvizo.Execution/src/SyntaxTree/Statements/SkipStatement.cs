/*
 * Syntax-tree node for a skip statement, which moves on to the next loop iteration; it holds only
 * its first token and compiles itself without a separate compiler.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary> Represents a skip statement (go to next loop iteration)</summary>
    public sealed class SkipStatement : IStatement
    {
    #region Constants

        public const string InvalidLocationError = "Invalid location for a break statement";

    #endregion

    #region Fields

        private IToken firstToken;

    #endregion

    #region Properties

        public IToken FirstToken
        {
            get { return firstToken; }
            set { firstToken = value; }
        }

    #endregion

    #region IStatement Members

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            if (context.CanBreakOrSkip)
                return new CompiledSkip();
            else
            {
                // The error is tied to FirstToken, so that token must be set for the message to
                // point at the statement.
                context.Errors.Add(this.FirstToken, InvalidLocationError);
                // Null marks failure, so callers must handle a null compiled statement and rely on
                // context.Errors for the reason.
                return null;
            }
        }

    #endregion
    }
}
