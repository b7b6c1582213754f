/*
 * Declares a compiler whose parameterless Compile call produces a CompiledEvent.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.Execution.Compiling.Compilers
{
	internal interface IEventCompiler
	{
		CompiledEvent Compile();
	}
}
