/*
 * Statement that contains nested blocks and lists them.
 */
using System.Collections.Generic;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IBlockStatement: IStatement
	{
		IEnumerable<IBlock> ListBlocks();
	}
}
