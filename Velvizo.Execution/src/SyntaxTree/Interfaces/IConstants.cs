/*
 * Constant table addressed by integer id, with loading, reading and its size.
 */
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IConstants
	{
		void LoadConstant(int constantId, Cell value);
		Cell GetConstant(int constantId);
		int Size { get; }
	}
}
