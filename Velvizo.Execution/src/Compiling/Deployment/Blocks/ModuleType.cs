/*
 * Distinguishes three kinds of compiled module: plain module, form and web service.
 */
namespace Velvizo.Execution.Compiling.Deployment.Blocks
{
	public enum ModuleType
	{
		Module,
		Form,
		WebService
	}
}
