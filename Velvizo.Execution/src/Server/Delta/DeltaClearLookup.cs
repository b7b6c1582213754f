/*
 * Records a lookup clearing for one target element. Its Apply leaves the virtual document
 * unchanged and only resolves Target, so it fails with ElementNotFoundException when the element
 * is missing. SendAfterLoad returns true and GetClientVersion returns this same instance.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaClearLookup : IDelta
	{
		private IDeltaTarget target;

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.ClearLookup; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendAfterLoad()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IDelta GetClientVersion()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
			Target.Locate(document);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeltaClearLookup()
		{
		}
	}
}
