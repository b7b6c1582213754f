namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;
    using Interfaces;
    using Lexing;

    /// <summary>
    /// Represents a concatenation operation.
    /// </summary>
    internal sealed class Concatenation : IExpression
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the expression at the left side.
        /// </summary>
        public IExpression LeftSide { get; set; }
        /// <summary>
        /// Gets or sets the expression at the right side.
        /// </summary>
        public IExpression RightSide { get; set; }
        /// <summary>
        /// The first token of this expression.
        /// </summary>
        public IToken FirstToken { get; private set; }
        #endregion
        #region Public functions
        /// <summary>
        /// Initializes a new instance of Concatenation.
        /// </summary>
        /// <param name="token">The token.</param>
        public Concatenation(IToken token)
        {
            // The token is fixed when the node is created, since the setter is private.
            FirstToken = token;
        }
        /// <summary>
        /// Folds both operands, then joins their text, so a numeric operand is joined in whatever
        /// form its string conversion gives.
        /// </summary>
        public bool CompileValue(ICompileContext context, out Cell value)
        {
            Cell leftCell, rightCell;
            if (!CompileTools.CompileOperands(context, LeftSide, RightSide,
                out leftCell, out rightCell))
            {
                value = new Cell();
                return false;
            }
            // Each cell is converted to a string before joining, so numbers are joined as text
            // rather than added.
            value = (Cell)((string)leftCell + (string)rightCell);
            return true;
        }
        /// <summary>
        /// The run-time node joins the two compiled operands in left-to-right order.
        /// </summary>
        ICompiledExpression IExpression.CompileExpression(ICompileContext context)
        {
            return new CompiledConcatenation(LeftSide.CompileExpression(context), 
                RightSide.CompileExpression(context));
        }
        #endregion
    }
}
