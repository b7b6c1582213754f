/*
 * Records that one element's contents in a virtual document are to be cleared. Apply resolves
 * Target through DeltaCommon, which throws ElementNotFoundException when the element cannot be
 * found, and then calls the element's ClearContents. GetClientVersion returns this same instance
 * and SendAfterLoad returns false.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaClearContents : IDelta
	{
		private IDeltaTarget target;

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.ClearContents; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendAfterLoad()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IDelta GetClientVersion()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
			Target.Locate(document).ClearContents();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeltaClearContents()
		{
		}
	}
}
