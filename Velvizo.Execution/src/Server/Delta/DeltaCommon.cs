/*
 * Shared Locate step for delta targets. It calls the target's TryLocate and, on a miss, throws
 * ElementNotFoundException with the target's GetDescription text.
 */
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Server.VirtualDom;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	internal static class DeltaCommon
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static VirtualElement Locate(IDeltaTarget target, VirtualDocument document)
		{
			if (target.TryLocate(document, out VirtualElement element))
			{
				return element;
			}
			throw new ElementNotFoundException(target.GetDescription());
		}
	}
}
