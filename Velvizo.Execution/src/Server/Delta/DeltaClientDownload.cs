/*
 * Holds an address and a target for a download, tagged with DeltaType.DownloadFile. It makes no
 * change to the virtual document: Apply has an empty body and never touches Target, so even a
 * target that cannot be found causes no error here. GetClientVersion returns this same instance,
 * and SendAfterLoad returns true.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaClientDownload : IDelta
	{
		private IDeltaTarget target;
		private string address;

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public string Address { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.address; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.address = value; } }

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.DownloadFile; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IDelta GetClientVersion()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendAfterLoad()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeltaClientDownload()
		{
		}
	}
}
