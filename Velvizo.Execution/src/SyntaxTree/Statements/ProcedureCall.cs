/*
 * Represents a statement that consists of a single function call, used for its effect. It keeps
 * the call expression in ArrayExpression and compiles it as a statement through
 * FunctionCallCompiler, so the call is run without its result being used as a value.
 */
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Compilers;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class ProcedureCall : IStatement
    {
        private IToken firstToken;
        /// <summary>
        /// The whole call, both name and arguments, is stored in this one FunctionCall; the
        /// statement adds nothing besides its first token.
        /// </summary>
        private FunctionCall arrayExpression;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProcedureCall()
        {
        }

        /// <summary>
        /// Primer token de la sentencia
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
        /// Expresión del arreglo
        /// </summary>
        public FunctionCall ArrayExpression
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return arrayExpression;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                arrayExpression = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // FunctionCallCompiler gets the stored call and CompileStatement is called instead of
            // compiling it as an expression, so what comes back is a statement.
            var c = new FunctionCallCompiler(context, ArrayExpression);
            return c.CompileStatement();
        }
    }
}
