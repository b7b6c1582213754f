using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Compilers;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// Syntax node for an if / else-if / else chain; the branches are tried in list order and the
    /// first true expression wins, so the order of IfBlocks is significant.
    /// </summary>
    public sealed class IfElseStatement : IBlockStatement
    {
        private IToken firstToken;
        private List<IfBlock> ifBlocks;
        private IBlock elseBlock;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IfElseStatement()
        {
            // Created empty here so IfBlocks is never null; the parser appends branches to this
            // list, since the setter is private.
            ifBlocks = new List<IfBlock>();
        }

        /// <summary>
        /// One conditional branch: the condition and the block it guards. Both are set after
        /// construction and are null until then.
        /// </summary>
        public class IfBlock
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public IfBlock()
            {
            }

            /// <summary>
            /// La expresión que se debe calcular para decidir si el bloque debe ejecutarse o no.
            /// </summary>
            public IExpression Expression
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return expression;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    expression = value;
                }
            }

            /// <summary>
            /// El bloque de código al que apunta este condicional.
            /// </summary>
            public IBlock Block
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return block;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    block = value;
                }
            }
            private IExpression expression;
            private IBlock block;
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
        /// Los bloques if ordenados por expresión.
        /// </summary>
        public List<IfBlock> IfBlocks
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ifBlocks;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                ifBlocks = value;
            }
        }

        /// <summary>
        /// El bloque else, opcionalmente nulo.
        /// </summary>
        public IBlock ElseBlock
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return elseBlock;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                elseBlock = value;
            }
        }

        /// <summary>
        /// Se calcula en runtime la primera expresión que da VERDADERO en los bloques if, y se ejecuta el primer bloque que cumple. Si ninguna expresión da verdadero, se ejecuta el else, si es que existe.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // The branch selection itself is done by IfElseCompiler; this node only supplies its
            // token, branches and optional else block.
            var c = new IfElseCompiler(context, this);
            return c.Compile();
        }
        /// <summary>
        /// Yields every child block in source order: each if branch first, then the else block
        /// last.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IEnumerable<IBlock> ListBlocks()
        {
            foreach (var c in IfBlocks)
                yield return c.Block;
            // The else block is optional, so it is yielded only when present; a chain with no else
            // yields exactly IfBlocks.Count blocks.
            if (ElseBlock != null)
                yield return ElseBlock;
        }
    }
}
