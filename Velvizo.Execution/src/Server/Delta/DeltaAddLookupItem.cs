/*
 * Carries a key, a description and a subtitle for one lookup item tied to a target element. Apply
 * changes nothing in the virtual document: it only resolves the target, so it fails with
 * ElementNotFoundException when the element is missing. The fields travel unchanged, since
 * GetClientVersion returns this same instance, and SendAfterLoad returns true.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaAddLookupItem : IDelta
	{
		private IDeltaTarget target;
		private string key;
		private string description;
		private string subtitle;

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.AddLookupItem; } }

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public string Key { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.key; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.key = value; } }

		public string Description { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.description; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.description = value; } }

		public string Subtitle { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.subtitle; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.subtitle = value; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendAfterLoad()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
			// The located element is discarded; the call is kept so that Apply throws when the
			// target cannot be found.
			Target.Locate(document);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IDelta GetClientVersion()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeltaAddLookupItem()
		{
		}
	}
}
