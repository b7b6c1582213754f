namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;

    /// <summary>
    /// Represents a operator equal.
    /// </summary>
    public sealed class ComparisonEqual : BinaryComparison
    {
        public override ICompiledExpression CompileExpression(ICompileContext context)
        {
            // The compiled node receives both operand expressions, so the comparison is evaluated
            // at run time rather than being folded here.
            return new CompiledEqual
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
            // Equality is decided by the Cell equality operator, so its rules for mixed value
            // kinds apply here.
            return (left == right);
        }
    }
}
