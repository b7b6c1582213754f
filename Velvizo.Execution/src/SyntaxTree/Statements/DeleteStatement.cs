using System.Collections.Generic;
using System.Linq;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Compilers;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary>
    /// Represents a delete statement.
    /// </summary>
    internal sealed class DeleteStatement : IFieldStatement
    {
        //statement first token
        private IToken _firstToken;
        //statement last token
        private IToken _lastToken;
        //statement table node
        private TableNode _table;
        //statement where conditions
        private WhereEntries _conditions;

        /// <summary>
        /// The first and last tokens mark the span of the statement; the last one is also given out
        /// as ClosingToken.
        /// </summary>
        public IToken FirstToken { get { return _firstToken; } set { _firstToken = value; } }
        public IToken LastToken { get { return _lastToken; } set { _lastToken = value; } }
        public TableNode Table { get { return _table; } set { _table = value; } }
        public WhereEntries Conditions { get { return _conditions; } set { _conditions = value; } }

        /// <summary>
        /// Both derived properties read through Table, so they throw if Table is unset, and
        /// CursorName also needs CursorToken.
        /// </summary>
        public string TableIdentifier { get { return Table.TableIdentifier; } }

        public string CursorName { get { return Table.CursorToken.Text; } }

        /// <summary>
        /// A statement must always provides a closing token.
        /// </summary>
        public IToken ClosingToken
        {
            get { return LastToken; }
        }

        /// <summary>
        /// Delete has no nested body, so it always reports an empty sequence, never null.
        /// </summary>
        public IEnumerable<IStatement> ChildStatements
        { get { return Enumerable.Empty<IStatement>(); } }

        /// <summary>
        /// DeleteCompiler reads the table, cursor and Conditions from this node, so parsing must
        /// have filled them before compiling.
        /// </summary>
        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            //compile the function for executing the 'delete' statement
            DeleteCompiler compiler = new DeleteCompiler(context, this);
            return compiler.Compile();
        }
    }
}
