/*
 * Compiles a compound assignment that applies a math operator to a variable and its current value,
 * then writes the result back. CompileStatement builds three parts: a setter for the variable
 * named by FirstToken, a read of that same variable through a SingleIdentifier, and the compiled
 * RightSide. Combine then joins the read and the right side with the operator chosen by Operation.
 * The result is wrapped in a CompiledAssignment whose target is that setter.
 */
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class MathAssignment : IStatement
    {
        private IToken firstToken;
        /// <summary>
        /// Chooses the node Combine builds; Sum, Subtract, Multiply and Divide each have their own
        /// case, and every other value takes the modulo branch.
        /// </summary>
        private BinaryMathOperation operation;
        /// <summary>
        /// Must be set before compiling, because CompileStatement calls RightSide.CompileExpression
        /// on it directly.
        /// </summary>
        private IExpression rightSide;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MathAssignment()
        {
        }

        /// <summary>
        /// El token donde comienza la sentencia.
        /// </summary>
        public IToken FirstToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return firstToken;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                firstToken = value;
            }
        }

        /// <summary>
        /// La operación matemática de la asignación.
        /// </summary>
        public BinaryMathOperation Operation
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return operation;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                operation = value;
            }
        }

        /// <summary>
        /// Obtener el valor derecho para asignar a la izquierda.
        /// </summary>
        public IExpression RightSide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return rightSide;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                rightSide = value;
            }
        }

        /// <summary>
        /// Efectuar la compilación de la asignación.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // Compilar el asignador.
            var left = SetterCompiler.Compile(context, FirstToken);
            // Compilar el lado izquierdo.
            var adder = new SingleIdentifierCompiler(context, new SingleIdentifier(FirstToken)).Compile();
            // Compilar el lado derecho.
            var right = RightSide.CompileExpression(context);
            // Obtener la combinación en una expresión.
            var sum = Combine(adder, right);
            // The setter and the value read both come from FirstToken, so the variable is read and
            // then written back. With Operation set to Multiply and a right side of 3, a variable
            // holding 4 is assigned 4 times 3.
            return new CompiledAssignment(left, sum);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ICompiledExpression Combine(ICompiledExpression left, ICompiledExpression right)
        {
            // The current value is always the left operand and the right side the second one, so
            // the order matters for the non-commutative cases: Subtract builds variable minus
            // right, never right minus variable.
            switch (Operation)
            {
                case BinaryMathOperation.Sum:
                    return new CompiledSum(left, right);
                case BinaryMathOperation.Subtract:
                    return new CompiledSubtraction(left, right);
                case BinaryMathOperation.Multiply:
                    return new CompiledProduct(left, right);
                case BinaryMathOperation.Divide:
                    return new CompiledDivision(left, right);
                default:
                    // The default branch is reached by Modulus and by any value not listed above.
                    // Before the modulo node is built, both Modulus as the expected value and the
                    // actual Operation are passed to Cell.CheckExpectedValue.
                    Cell.CheckExpectedValue(BinaryMathOperation.Modulus, Operation);
                    return new CompiledModulo(left, right);
            }
        }
    }
}
