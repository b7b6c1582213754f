/*
 * Transaction block node holding one MainBlock. Compiling hands the context and this node to
 * TransactionCompiler.
 */
using Velvizo.Database.Operation;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;
using Velvizo.Execution.SyntaxTree.Interfaces;

namespace Velvizo.Execution.SyntaxTree.Statements
{
	internal sealed class TransactionStatement : IBlockStatement
	{
		public IToken FirstToken { get; set; }

		public IBlock MainBlock { get; set; }


		public ICompiledStatement CompileStatement(FunctionCompileContext context)
		{
			var com = new TransactionCompiler(context, this);
			return com.Compile();
		}


		public IEnumerable<IBlock> ListBlocks()
		{
			// Exactly one block is yielded, even when MainBlock is unset, so block walkers reach
			// the statements inside the transaction.
			yield return MainBlock;
		}
	}
}
