/*
 * Parameter direction numbered from 1 (in, ref or out), so zero names no direction.
 */
namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public enum ParameterSense
	{
		ParameterIn = 1,
		ParameterRef = 2,
		ParameterOut = 3
	}
}
