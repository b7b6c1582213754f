using System.Linq;

namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;
    using Interfaces;
    using Lexing;

    /// <summary>
    /// Provides the base for a binary comparison operation.
    /// </summary>
    public abstract class BinaryComparison : IBinaryComparison, IExpression
    {
        #region Private members
        private IExpression m_LeftOperand;
        private IExpression m_RightOperand;
        private IToken m_FirstToken;
        #endregion
        #region Abstract member definitions
        /// <summary>
        /// Compiles this expression into an object of type ICompiledExpression.
        /// </summary>
        /// <param name="context">The context at which this member should be 
        /// compiled.</param>
        /// <returns>An object of type ICompiledExpression.</returns>
        public abstract ICompiledExpression CompileExpression(ICompileContext context);
        /// <summary>
        /// Compares the left side with the right side.
        /// </summary>
        /// <param name="left">The value at the left.</param>
        /// <param name="right">The value at the right.</param>
        /// <returns>True or false.</returns>
        protected abstract bool Compare(Cell left, Cell right);
        #endregion
        #region Public members
        /// <summary>
        /// Gets or sets the expression at the left side.
        /// </summary>
        public IExpression LeftSide
        {
            get { return m_LeftOperand; }
            set { m_LeftOperand = value; }
        }
        /// <summary>
        /// Gets or sets the expression at the right side.
        /// </summary>
        public IExpression RightSide
        {
            get { return m_RightOperand; }
            set { m_RightOperand = value; }
        }
        /// <summary>
        /// Gets the first token of this operation.
        /// </summary>
        public IToken FirstToken
        {
            get { return m_FirstToken; }
            set { m_FirstToken = value; }
        }
        /// <summary>
        /// Compiles this expression into a cell value.
        /// </summary>
        /// <param name="context">The context at which this operation
        /// must be compiled.</param>
        /// <param name="value">The value resulting from the compilation.</param>
        /// <returns>If not any trouble occurs when compiling an operand, true.
        /// Otherwise, false.</returns>
        public bool CompileValue(ICompileContext context, out Cell value)
        {
            // Both operands are folded even when the left one fails, so errors from each side are
            // reported in a single pass.
            Cell leftValue;
            var resultLeft = LeftSide.CompileValue(context, out leftValue);
            Cell rightValue;
            var resultRight = RightSide.CompileValue(context, out rightValue);
            // A folded result exists only when both operands folded; otherwise the caller gets a
            // default cell and false.
            if (resultLeft && resultRight)
            {
                // The bool result is wrapped as a nullable bool before the cast, so the comparison
                // yields a boolean cell.
                value = (Cell)(bool?)Compare(leftValue, rightValue);
                return true;
            }
            else
            {
                // An out parameter must be assigned on every path, so a default cell stands in
                // when folding failed.
                value = new Cell();
                return false;
            }
        }
        #endregion
    }
}
