/*
 * Compiled assignment target that asynchronously stores a Cell value within an execution context.
 */
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Setters
{
	internal interface ICompiledSetter
	{
		Task SetValue(IExecutionContext context, Cell value);
	}
}
