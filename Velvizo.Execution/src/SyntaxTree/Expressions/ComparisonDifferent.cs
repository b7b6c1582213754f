namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;

    /// <summary>
    /// Provides the base for a comparison operator evaluating that its two operands are different.
    /// </summary>
    public sealed class ComparisonDifferent : BinaryComparison
    {
        public override ICompiledExpression CompileExpression(ICompileContext context)
        {
            // Builds the run-time inequality node from both compiled operands; the class is named
            // ComparisonDifferent even though the file name differs.
            return new CompiledDifferent
            {
                LeftSide = LeftSide.CompileExpression(context),
                RightSide = RightSide.CompileExpression(context)
            };
        }

        /// <summary>
        /// Compares the left side with the right side.
        /// </summary>
        /// <param name="left">The value at the left.</param>
        /// <param name="right">The value at the right.</param>
        /// <returns>True or false.</returns>
        protected override bool Compare(Cell left, Cell right)
        {
            // The result follows the Cell inequality operator, so it stays consistent with
            // ComparisonEqual only as far as that operator agrees with the equality one.
            return (left != right);
        }
    }
}
