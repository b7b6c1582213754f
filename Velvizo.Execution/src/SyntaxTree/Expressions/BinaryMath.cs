using System;
using System.Linq;

namespace Velvizo.Execution.SyntaxTree.Expressions
{
    using Compiling.Deployment.Expressions;
    using Compiling.Main;
    using Extensibility.Operation;
    using Interfaces;
    using Lexing;

    /// <summary>
    /// Represents a binary operation.
    /// </summary>
    public sealed class BinaryMath : IExpression
    {
        #region Private members
        private IToken m_FirstToken;
        #endregion
        #region Public members
        /// <summary>
        /// Gets or sets the first token of this expression.
        /// </summary>
        public IToken FirstToken
        {
            get { return m_FirstToken; }
            set { m_FirstToken = value; }
        }
        /// <summary>
        /// Gets or sets the operator applied to both the logic
        /// and the mathematical operands.
        /// </summary>
        public BinaryMathOperation Operator { get; set; }
        /// <summary>
        /// Gets or sets the operand at the left of the operator. If another binary math operation
        /// is configured here, then the operator (especially the one at the left side) has 
        /// inferior precedence with respect to the operator at the right.
        /// </summary>
        public IExpression LeftSide { get; set; }
        /// <summary>
        /// Gets or sets the operand at the right of the operator. If another binary math operation
        /// is configured here, then the operator (especially the one at the left side) has 
        /// superior precedence with respect to the operator at the right.
        /// </summary>
        public IExpression RightSide { get; set; }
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
            // Folding stops before any calculation when an operand cannot be folded, leaving
            // operand errors as the only reports.
            Cell leftValue, rightValue;
            if (!CompileTools.CompileOperands(context, LeftSide, RightSide, out leftValue, out rightValue))
            {
                value = new Cell();
                return false;
            }
            // Any exception from the cell operators, for example a division by zero between
            // constants, is turned into a compile error on this node's first token instead of
            // escaping the compiler.
            try
            {
                value = Calculate(leftValue, rightValue);
                return true;
            }
            catch
            {
                // The error is added against FirstToken, so that token should be set before
                // folding.
                context.Errors.Add(FirstToken, "Runtime error. Cannot compute the supplied operands.");
                value = new Cell();
                return false;
            }
        }
        #endregion
        #region Internal members
        /// <summary>
        /// Calculates an operation, with the left side and the right side specified in the parameters.
        /// </summary>
        /// <param name="left">The value at the left hand.</param>
        /// <param name="right">The value at the right hand.</param>
        /// <returns>The result of the operation.</returns>
        internal Cell Calculate(Cell left, Cell right)
        {
            // The folding switch and the one in CompileExpression must cover the same operators;
            // an operator added here but not there compiles to a modulo node after the
            // expected-value check.
            switch (Operator)
            {
                case BinaryMathOperation.Sum: return left + right;
                case BinaryMathOperation.Subtract: return left - right;
                case BinaryMathOperation.Multiply: return left * right;
                case BinaryMathOperation.Divide: return left / right;
                case BinaryMathOperation.Modulus: return left % right;
                default:
                    // Reaching this default throws, and the catch in CompileValue reports it as a
                    // compile error rather than a crash.
                    throw new NotImplementedException("Calculate cases in BinaryMath.cs");
            }
        }
        #endregion

        /// <summary>
        /// Both operands are compiled before the operator is examined, so operand errors are
        /// reported even for an unexpected operator.
        /// </summary>
        public ICompiledExpression CompileExpression(ICompileContext context)
        {
            var compiledLeft = LeftSide.CompileExpression(context);
            var compiledRight = RightSide.CompileExpression(context);
            switch (Operator)
            {
                case BinaryMathOperation.Sum: return new CompiledSum(compiledLeft, compiledRight);
                case BinaryMathOperation.Subtract: return new CompiledSubtraction(compiledLeft, compiledRight);
                case BinaryMathOperation.Multiply: return new CompiledProduct(compiledLeft, compiledRight);
                case BinaryMathOperation.Divide: return new CompiledDivision(compiledLeft, compiledRight);
                default:
                    // Modulus is the only operator left for the default branch; this checks that
                    // the operator really is Modulus before a modulo node is built.
                    Cell.CheckExpectedValue<BinaryMathOperation>(BinaryMathOperation.Modulus,
                        Operator);
                    return new CompiledModulo(compiledLeft, compiledRight);
            }
        }
    }
}
