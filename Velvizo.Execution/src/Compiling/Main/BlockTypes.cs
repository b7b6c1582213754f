/*
 * Names the kinds of block that block compilation is told about, from the main block to
 * transaction blocks.
 */
namespace Velvizo.Execution.Compiling.Main
{
	public enum BlockTypes
	{
		MainBlock,
		IfElseBlock,
		SwitchBlock,
		WhileBlock,
		ForBlock,
		NewBlock,
		ForeachBlock,
		ServerlockBlock,
		TransactionBlock
	}
}
