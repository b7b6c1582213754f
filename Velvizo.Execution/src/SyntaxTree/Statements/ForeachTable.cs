/*
 * Describes a loop over a named table, made up of a cursor variable, the table identifier, offset
 * and limit expressions, where-conditions and a main body. Besides its own fields, it answers
 * IFieldStatement queries by forwarding to other members: the cursor name is the loop variable's
 * name, and the closing token and child statements come from the main body. Compiling hands the
 * node and context to a new ForeachTableCompiler, and ListBlocks exposes the main body as its only
 * block.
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
    public sealed class ForeachTable : IFieldStatement, IBlockStatement
    {
        public IToken                 FirstToken      {
            [MethodImpl(AggressiveInlining)] get     {
                return firstToken;
            }
            [MethodImpl(AggressiveInlining)] set     {
                firstToken = value;
            }
        }
        public IToken                 TokenVariable   {
            [MethodImpl(AggressiveInlining)] get     {
                return tokenVariable;
            }
            [MethodImpl(AggressiveInlining)] set     {
                tokenVariable = value;
            }
        }
        public IToken                 TokenTable      {
            [MethodImpl(AggressiveInlining)] get     {
                return tokenTable;
            }
            [MethodImpl(AggressiveInlining)] set     {
                tokenTable = value;
            }
        }
        public IExpression            Offset          {
            [MethodImpl(AggressiveInlining)] get     {
                return offset;
            }
            [MethodImpl(AggressiveInlining)] set     {
                offset = value;
            }
        }
        public IExpression            Limit           {
            [MethodImpl(AggressiveInlining)] get     {
                return limit;
            }
            [MethodImpl(AggressiveInlining)] set     {
                limit = value;
            }
        }
        public string                 VariableName    {
            [MethodImpl(AggressiveInlining)] get     {
                return variableName;
            }
            [MethodImpl(AggressiveInlining)] set     {
                variableName = value;
            }
        }
        public string                 TableIdentifier {
            [MethodImpl(AggressiveInlining)] get     {
                return tableIdentifier;
            }
            [MethodImpl(AggressiveInlining)] set     {
                tableIdentifier = value;
            }
        }
        public WhereEntries           Conditions      {
            [MethodImpl(AggressiveInlining)] get     {
                return conditions;
            }
            [MethodImpl(AggressiveInlining)] set     {
                conditions = value;
            }
        }
        public IBlock                 MainBody        {
            [MethodImpl(AggressiveInlining)] get     {
                return mainBody;
            }
            [MethodImpl(AggressiveInlining)] set     {
                mainBody = value;
            }
        }
        /// <summary>
        /// CursorName has no storage of its own and returns VariableName. Assigning VariableName
        /// therefore also changes the cursor name, and the two can never differ.
        /// </summary>
        public string                 CursorName
        {
            [MethodImpl(AggressiveInlining)] get    { return VariableName; }
        }
        /// <summary>
        /// The value is forwarded to MainBody on every read, so this property and ChildStatements
        /// throw a NullReferenceException while MainBody is unset.
        /// </summary>
        public IToken                 ClosingToken
        {
            [MethodImpl(AggressiveInlining)] get    { return MainBody.ClosingToken; }
        }
        /// <summary>
        /// Returns the body's Statements as they stand at each access. This getter adds no copy or
        /// caching, so a MainBody replaced later is seen by the next read.
        /// </summary>
        public IEnumerable<IStatement>  ChildStatements
        {
            [MethodImpl(AggressiveInlining)] get
            {
                return MainBody.Statements;
            }
        }

        /// <summary>
        /// Each call makes a new ForeachTableCompiler from the context and this node. Because the
        /// compiler receives the node itself, it works with the current values of all properties,
        /// including Offset, Limit and Conditions.
        /// </summary>
        [MethodImpl(NoInlining)] public  ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            ForeachTableCompiler compiler =  new ForeachTableCompiler(context, this);
            return compiler.Compile();
        }

        /// <summary>
        /// Enumeration is deferred like in the other statements: MainBody is read when enumeration
        /// starts and yields one element, which is null if the body was never set.
        /// </summary>
        [MethodImpl(NoInlining)] public IEnumerable<IBlock> ListBlocks()
        {
            yield return MainBody;
        }

        private IToken              firstToken;
        private IToken              tokenVariable;
        private IToken              tokenTable;
        private IExpression         offset;
        private IExpression         limit;
        private string              variableName;
        private string              tableIdentifier;
        private WhereEntries        conditions;
        private IBlock              mainBody;
    }
}
