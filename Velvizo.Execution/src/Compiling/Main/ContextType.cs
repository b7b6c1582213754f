/*
 * Distinguishes a function context from an event context.
 */
namespace Velvizo.Execution.Compiling.Main
{
	public enum ContextType
	{
		FunctionContext,
		EventContext
	}
}
