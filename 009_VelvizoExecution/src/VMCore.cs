using System.Runtime.CompilerServices;

namespace Velvizo.Execution
{
	/// <summary>
	/// The inlining options the statement nodes name through <c>using static</c>.
	/// </summary>
	internal static class VMCore
	{
		public const MethodImplOptions AggressiveInlining = MethodImplOptions.AggressiveInlining;
		public const MethodImplOptions NoInlining = MethodImplOptions.NoInlining;
	}
}
