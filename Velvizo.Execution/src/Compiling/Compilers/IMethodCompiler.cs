/*
 * Exposes a method compiler's allowed parameter count range and whether it accepts an element
 * type.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
	internal interface IMethodCompiler
	{
		int MinParameters { get; }
		int MaxParameters { get; }
		bool AcceptsElementType { get; }
	}
}
