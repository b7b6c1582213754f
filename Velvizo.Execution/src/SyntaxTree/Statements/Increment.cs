using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// Syntax node for a variable increment, compiled as an assignment of the variable plus a
    /// constant.
    /// </summary>
    internal sealed class Increment : IStatement
    {
        private IToken firstToken;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Increment()
        {
        }

        /// <summary>
        /// Primer token de la sentencia.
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
        /// Compila el incremento aumentando en 1 el acumulador.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // A plain increment always adds 1, so "x" becomes "x = x + 1".
            return CompileStatement(context, FirstToken, 1);
        }

        /// <summary>
        /// Crea un incremento de una constante.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ICompiledStatement CompileStatement(FunctionCompileContext context, IToken token, Cell constant)
        {
            // Compilar el asignador.
            var left = SetterCompiler.Compile(context, token);
            // Crear el objeto variable de adición.
            var compiledAdd = new SingleIdentifier(token).CompileExpression(context);
            // Crear el literal de la constante.
            var literal1 = new CompiledLiteral(constant);
            // Crear la expresión de suma.
            var sum = new CompiledSum(compiledAdd, literal1);
            // Crear la expresión de asignación.
            return new CompiledAssignment(left, sum);
        }
    }
}
