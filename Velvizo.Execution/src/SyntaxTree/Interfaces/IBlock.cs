/*
 * Statement list bounded by opening and closing tokens, compiled into a CompiledBlock using a
 * function compile context and the kind of block it is.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using System.Collections.Generic;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IBlock
	{
		List<IStatement> Statements { get; }
		CompiledBlock CompileBlock(FunctionCompileContext context, BlockTypes type);
		IToken OpeningToken { get; set; }
		IToken ClosingToken { get; set; }
	}
}
