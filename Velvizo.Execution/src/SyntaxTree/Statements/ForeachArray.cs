/*
 * Represents a loop over the elements of an array. It keeps the loop variable both as its token
 * and as a name, along with the token where the array expression starts, the array expression
 * itself and the body. The array source is typed as a FunctionCall rather than a general
 * expression, so only a call can be stored there. Compiling passes the node and context to a new
 * ForeachArrayCompiler, and ListBlocks yields the body for callers that walk nested blocks.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Collections.Generic;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.SyntaxTree.Statements
{
    internal sealed class ForeachArray : IBlockStatement
    {
        public IToken            FirstToken          {
            [MethodImpl(AggressiveInlining)] get     {
                return firstToken;
            }
            [MethodImpl(AggressiveInlining)] set     {
                firstToken = value;
            }
        }
        /// <summary>
        /// VariableToken and VariableName are set independently, and nothing here keeps the name in
        /// step with the token's text.
        /// </summary>
        public IToken            VariableToken       {
            [MethodImpl(AggressiveInlining)] get     {
                return variableToken;
            }
            [MethodImpl(AggressiveInlining)] set     {
                variableToken =  value;
            }
        }
        public IToken            FirstTokenArray     {
            [MethodImpl(AggressiveInlining)] get     {
                return firstTokenArray;
            }
            [MethodImpl(AggressiveInlining)] set     {
                firstTokenArray = value;
            }
        }
        public string            VariableName        {
            [MethodImpl(AggressiveInlining)] get     {
                return variableName;
            }
            [MethodImpl(AggressiveInlining)] set     {
                variableName = value;
            }
        }
        public FunctionCall      ArrayExpression     {
            [MethodImpl(AggressiveInlining)] get     {
                return arrayExpression;
            }
            [MethodImpl(AggressiveInlining)] set     {
                arrayExpression = value;
            }
        }
        public IBlock            Body                {
            [MethodImpl(AggressiveInlining)] get     {
                return body;
            }
            [MethodImpl(AggressiveInlining)] set     {
                body = value;
            }
        }

        /// <summary>
        /// A new compiler is created on every call, so compiling the same node twice does not share
        /// compiler state.
        /// </summary>
        [MethodImpl(NoInlining)] public ICompiledStatement CompileStatement(FunctionCompileContext context)
        {
            ForeachArrayCompiler compiler =  new ForeachArrayCompiler(context, this);
            return compiler.Compile();
        }

        /// <summary>
        /// Enumeration is deferred: Body is read when enumeration starts, and a null body yields a
        /// single null element.
        /// </summary>
        [MethodImpl(NoInlining)] public IEnumerable<IBlock>  ListBlocks()
        {
            yield return Body;
        }

        private IToken          firstToken;
        private IToken          variableToken;
        private IToken          firstTokenArray;
        private string          variableName;
        private FunctionCall    arrayExpression;
        private IBlock          body;
    }
}
