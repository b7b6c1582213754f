namespace Velvizo.Execution
{
	/// <summary>
	/// Trace has an empty body, as 008's ProtectionHelper; NoInlining keeps it a separate call.
	/// </summary>
	internal static class Activation
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void Trace() { }
	}
}
