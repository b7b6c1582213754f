/*
 * Event data carrying one settable Confirm flag, which stays false until something sets it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Transport
{
	public sealed class UpdateSolutionEventArgs : EventArgs
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UpdateSolutionEventArgs()
		{
		}

		public bool Confirm
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}
}
