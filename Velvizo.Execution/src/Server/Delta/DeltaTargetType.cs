/*
 * Kinds of delta target, numbered from 1, so zero names no target type.
 */
namespace Velvizo.Execution.Server.Delta
{
	public enum DeltaTargetType
	{
		Element = 1,
		TableRow = 2,
		TableCell = 3,
		TableCellContents = 4,
		Body = 5,
		Child = 6
	}
}
