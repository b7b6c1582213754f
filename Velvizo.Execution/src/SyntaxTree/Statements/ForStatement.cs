/*
 * Holds the parsed parts of a counted loop (an initializing statement, a continue condition, an
 * advancing statement and a body block) as settable properties with no checks. The compile step
 * hands the whole node to a new ForCompiler along with the function's compile context. ListBlocks
 * exposes the single body so that callers walking nested blocks can reach it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    public sealed class ForStatement : IBlockStatement
    {
        /// <summary>
        /// This is an iterator, so Body is read only when the sequence is enumerated. A body set
        /// after this call but before enumeration is the one returned, and a null body yields one
        /// null entry rather than an empty sequence.
        /// </summary>
        [MethodImpl(NoInlining)] public IEnumerable<IBlock> ListBlocks()
        {
            yield return Body;
        }

        public IToken                FirstToken           {
            [MethodImpl(AggressiveInlining)] get          {
                return firstToken;
            }
            [MethodImpl(AggressiveInlining)] set          {
                firstToken = value;
            }
        }
        public IStatement            CounterInitialize    {
            [MethodImpl(AggressiveInlining)] get          {
                return counterInitialize;
            }
            [MethodImpl(AggressiveInlining)] set          {
                counterInitialize = value;
            }
        }
        public IExpression           ContinueCondition    {
            [MethodImpl(AggressiveInlining)] get          {
                return continueCondition;
            }
            [MethodImpl(AggressiveInlining)] set          {
                continueCondition = value;
            }
        }
        public IStatement            CounterAdvance       {
            [MethodImpl(AggressiveInlining)] get          {
                return counterAdvance;
            }
            [MethodImpl(AggressiveInlining)] set          {
                counterAdvance = value;
            }
        }
        public IBlock                Body                 {
            [MethodImpl(AggressiveInlining)] get          {
                return body;
            }
            [MethodImpl(AggressiveInlining)] set          {
                body = value;
            }
        }

        /// <summary>
        /// Each call builds a fresh ForCompiler from the context and this node, so the node keeps
        /// no compiler state between compilations.
        /// </summary>
        [MethodImpl(NoInlining)] public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            ForCompiler compiler =  new ForCompiler(context, this);
            return compiler.Compile();
        }

        private IToken             firstToken;
        private IStatement         counterInitialize;
        private IExpression        continueCondition;
        private IStatement         counterAdvance;
        private IBlock             body;
    }
}
