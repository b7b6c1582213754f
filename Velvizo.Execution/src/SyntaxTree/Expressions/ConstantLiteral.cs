namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;
    using Interfaces;
    using Lexing;

    /// <summary>
    /// Represents a constant value, either numeric or textual.
    /// </summary>
    public sealed class ConstantLiteral : IExpression
    {
        #region Public members
        /// <summary>
        /// Gets the inner value of this constant object.
        /// </summary>
        public Cell Value { get; set; }
        /// <summary>
        /// Gets or sets the first token of this expression.
        /// </summary>
        public IToken FirstToken { get; set; }
        /// <summary>
        /// Initializes a new instance of ConstantLiteral.
        /// </summary>
        /// <param name="value">The inner value of this constant.</param>
        public ConstantLiteral(IToken token, Cell value)
        {
            // The value is fixed when the literal is parsed, so folding needs no context.
            FirstToken = token;
            Value = value;
        }
        /// <summary>
        /// Compiles the value (which is already stored) and returns it.
        /// </summary>
        /// <param name="context">The context at which this constant
        /// have to exists.</param>
        /// <param name="value">The resulting value.</param>
        /// <returns>Always true.</returns>
        public bool CompileValue(ICompileContext context, out Cell value)
        {
            // Folding a literal never fails and never reports an error.
            value = Value;
            return true;
        }
        ICompiledExpression IExpression.CompileExpression(ICompileContext context)
        {
            // The run-time node carries the same cell as the folded value.
            return new CompiledLiteral(Value);
        }
        #endregion
    }
}
