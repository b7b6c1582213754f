/*
 * Describes a component at run time through three asynchronous calls against an execution context:
 * one resolves the compiled form module it refers to, one builds a compiled link from a list of
 * compiled parameter expressions, and one produces the address bar text.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.VirtualDom;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	internal interface IComponentDescriptor
	{
		Task<CompiledModule> ResolveFormReference(IExecutionContext context);
		Task<CompiledLink> GetCompiledLink(IExecutionContext context, List<ICompiledExpression> parameters);
		Task<string> GetAddressBar(IExecutionContext context);
	}
}
