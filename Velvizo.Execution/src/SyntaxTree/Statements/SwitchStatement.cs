using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    /// <summary> This is a switch statement</summary>
    public sealed class SwitchStatement : IBlockStatement, IStatement
    {
    #region Fields

        private IToken firstToken;
        private IExpression switchExpression;
        /// <summary>
        /// Created empty in the constructor and only replaceable privately, so Entries is never
        /// null and rows are added to the existing list.
        /// </summary>
        private List<SwitchRow> entries;
        /// <summary>
        /// Null when the switch has no default branch.
        /// </summary>
        private IBlock defaultBlock;

    #endregion

    #region Properties

        public IToken FirstToken
        {
            get { return firstToken; }
            set { firstToken = value; }
        }

        /// <summary> Expression evaluared to perform switching</summary>
        public IExpression SwitchExpression
        {
            get { return switchExpression; }
            set { switchExpression = value; }
        }

        /// <summary> Possible switch values</summary>
        public List<SwitchRow> Entries
        {
            get { return entries; }
            private set { entries = value; }
        }

        /// <summary> Optional default value's block</summary>
        public IBlock Default
        {
            get { return defaultBlock; }
            set { defaultBlock = value; }
        }

    #endregion

        /// <summary> Switch value. One or more cases per block</summary>
        public sealed class SwitchRow
        {
        #region Fields

            /// <summary>
            /// Token where this case row begins, for error positions.
            /// </summary>
            private IToken token;
            private List<IExpression> expressions;
            private IBlock block;

        #endregion

        #region Constructors

            /// <summary> Creates a new instance</summary>
            public SwitchRow()
            {
                // Starts empty so the parser can add one or more case values for the same block.
                expressions = new List<IExpression>();
            }

        #endregion

        #region Properties

            public IToken Token
            {
                get { return token; }
                set { token = value; }
            }

            /// <summary> args for block (allow multiples)</summary>
            public List<IExpression> Expressions
            {
                get { return expressions; }
                set { expressions = value; }
            }

            public IBlock Block
            {
                get { return block; }
                set { block = value; }
            }

        #endregion
        }

    #region Constructors

        /// <summary> Creates a new switch statement</summary>
        public SwitchStatement()
        {
            // Always initialized so ListBlocks and the compiler can enumerate Entries without a
            // null check.
            entries = new List<SwitchRow>();
        }

    #endregion

    #region IStatement Members

        public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            // SwitchCompiler handles matching SwitchExpression against each row's expressions and
            // the default fallback.
            Compiling.Compilers.SwitchCompiler c = new Compiling.Compilers.SwitchCompiler(context, this);
            return c.Compile();
        }

    #endregion

    #region IBlockStatement Members        

        public IEnumerable<IBlock> ListBlocks()
        {
            // Blocks are yielded in row order, and each row contributes exactly one block
            // regardless of how many case values it has.
            foreach (var entry in this.Entries)
                yield return entry.Block;
            // Default comes last and only when present; a switch with two rows and no default
            // yields two blocks.
            if (this.Default != null)
                yield return this.Default;
        }

    #endregion
    }

    /// <summary> Used internally do parse tables in sql queries</summary>
    internal sealed class TableNode
    {
    #region Fields

        private IToken tableToken;
        private IToken variableNameToken;
        /// <summary>
        /// OptionalVariableName may be null when the query names no active variable;
        /// TableIdentifier holds the text after the ':' character.
        /// </summary>
        private string optionalVariableName, tableIdentifier;
        private IToken cursorToken;

    #endregion

    #region Properties

        /// <summary> The first token used to describe the table</summary>
        public IToken TableToken
        {
            get { return tableToken; }
            set { tableToken = value; }
        }

        /// <summary> The name variable to use when enumerating row names</summary>
        public IToken VariableNameToken
        {
            get { return variableNameToken; }
            set { variableNameToken = value; }
        }

        /// <summary> Optional active variable to enumerate</summary>
        public string OptionalVariableName
        {
            get { return optionalVariableName; }
            set { optionalVariableName = value; }
        }

        /// <summary> Identifier for the table (after the : character)</summary>
        public string TableIdentifier
        {
            get { return tableIdentifier; }
            set { tableIdentifier = value; }
        }

        /// <summary> The last used token</summary>
        public IToken CursorToken
        {
            // Records the last token consumed while parsing the table description, so parsing can
            // resume from this position.
            get { return cursorToken; }
            set { cursorToken = value; }
        }

    #endregion
    }
}
