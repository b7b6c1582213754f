/*
 * Reads and writes Cell values by integer variable id.
 */
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IVariables
	{
		void SetValue(int variableId, Cell value);
		Cell GetValue(int variableId);
	}
}
