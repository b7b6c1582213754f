/*
 * Holds a merge statement as a syntax node: the token where it starts and two function calls, one
 * on each side. The node does no checking or transforming of its own. CompileStatement passes the
 * whole node to MergeCompiler, which reads these properties and produces the compiled statement.
 * The sides therefore need to be assigned before compilation.
 */
using System.Diagnostics;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using static System.Diagnostics.Debug;
using Velvizo.Execution.Compiling.Compilers;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class MergeStatement : IStatement
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MergeStatement()
        {
        }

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
        /// Function call on the left side of the merge; stored as parsed and only read by the
        /// compiler.
        /// </summary>
        public FunctionCall LeftSide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return leftSide;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                leftSide = value;
            }
        }
        /// <summary>
        /// Function call on the right side of the merge; like LeftSide, it is kept here and
        /// interpreted by MergeCompiler.
        /// </summary>
        public FunctionCall RightSide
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // A new MergeCompiler is built on each call, so compiling the same node twice runs the
            // compiler twice and yields two separate compiled statements.
            var c = new MergeCompiler(context, this);
            return c.Compile();
        }

        private IToken firstToken;
        private FunctionCall leftSide;
        private FunctionCall rightSide;
    }
}
