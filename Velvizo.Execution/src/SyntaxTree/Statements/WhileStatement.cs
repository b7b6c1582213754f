/*
 * While loop node made of a condition expression and a body block. Compiling hands it to
 * WhileCompiler.
 */
using Velvizo.Database.Operation;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
	public sealed class WhileStatement : IBlockStatement
	{
		public IToken FirstToken { get; set; }

		public IExpression Condition { get; set; }

		public IBlock Body { get; set; }

		public ICompiledStatement CompileStatement(FunctionCompileContext context)
		{
			var com = new WhileCompiler(context, this);
			return com.Compile();
		}

		public IEnumerable<IBlock> ListBlocks()
		{
			// Only the body is listed because the condition is an expression, not a block.
			yield return Body;
		}
	}
}
