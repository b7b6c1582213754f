/*
 * Represents an insert statement as a syntax node: the statement's first and last tokens, the
 * table node being inserted into and the field values to assign. TableIdentifier and CursorName
 * are computed on every read from Table, ClosingToken mirrors LastToken, and ChildStatements is
 * always empty, since an insert holds no nested statements. CompileStatement hands the whole node
 * to InsertCompiler, so every settable property should be filled in, normally by the parser,
 * before compilation runs.
 */
using System.Collections.Generic;
using System.Linq;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Compilers;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class InsertStatement : IFieldStatement
    {
        private IToken firstToken;
        private IToken lastToken;
        /// <summary>
        /// Holds the target table; TableIdentifier and CursorName both read through it, so it has
        /// to be assigned before either of them is read.
        /// </summary>
        private TableNode table;
        /// <summary>
        /// Holds the field/value assignments of the insert; this class only stores them and leaves
        /// their use to the compiler.
        /// </summary>
        private FieldValues values;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public InsertStatement()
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
        /// Último token de la sentencia.
        /// </summary>
        public IToken LastToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return lastToken;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                lastToken = value;
            }
        }

        /// <summary>
        /// La tabla a la que se hace la inserción.
        /// </summary>
        public TableNode Table
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return table;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                table = value;
            }
        }

        /// <summary>
        /// Declaraciones de asignaciones de valores.
        /// </summary>
        public FieldValues Values
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return values;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                values = value;
            }
        }

        /// <summary>
        /// Encontrar el identificador de la tabla dentro del nodo de la tabla.
        /// </summary>
        public string TableIdentifier
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Nothing is cached here: the value comes from the current Table on each read, so
                // replacing Table changes what this returns.
                return Table.TableIdentifier;
            }
        }
        public string CursorName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Uses the raw text of the table node's cursor token, so reading it needs both
                // Table and Table.CursorToken to be set.
                return Table.CursorToken.Text;
            }
        }
        public IToken ClosingToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Reads the current LastToken on each call, so the two properties always report
                // the same token.
                return LastToken;
            }
        }
        public IEnumerable<IStatement> ChildStatements
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Returns an empty sequence instead of null, so callers can enumerate the children
                // of any statement without a null check.
                return Enumerable.Empty<IStatement>();
            }
        }

        /// <summary>
        /// Genera opcode para la declaración de inserción.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // All code generation for the insert happens in InsertCompiler, which receives this
            // node and reads its properties during Compile.
            var c = new InsertCompiler(context, this);
            return c.Compile();
        }
    }
}
