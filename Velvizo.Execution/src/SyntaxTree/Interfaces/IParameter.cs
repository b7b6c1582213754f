/*
 * Mutable parameter declaration: name, direction and variable id.
 */
namespace Velvizo.Execution.SyntaxTree.Interfaces
{
	public interface IParameter
	{
		string Name { get; set; }
		ParameterSense Sense { get; set; }
		int VariableId { get; set; }
	}
}
