namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;

    /// <summary>
    /// Represents a comparison more than expression.
    /// </summary>
    public sealed class ComparisonMore : BinaryComparison
    {
        public override ICompiledExpression CompileExpression(ICompileContext context)
        {
            // Builds the run-time node for strict greater than from both compiled operands.
            return new CompiledMoreThan
            {
                LeftSide = LeftSide.CompileExpression(context),
                RightSide = RightSide.CompileExpression(context),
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
            // The Cell greater-than operator decides the result, including any rule it applies
            // across mixed value kinds.
            return (left > right);
        }
    }
}
