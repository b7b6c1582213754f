/*
 * Records an attribute to add to one element of a virtual document. Apply resolves the element
 * through its target, so a missing element throws rather than being skipped.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaAddAttribute : IDelta
	{
		private IDeltaTarget target;
		private string attr;

		public IDeltaTarget Target { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.target; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.target = value; } }

		public string Attribute { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.attr; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.attr = value; } }

		public DeltaType DeltaType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaType.AddAttribute; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IDelta GetClientVersion()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SendAfterLoad()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Apply(VirtualDocument document)
		{
			VirtualElement element = Target.Locate(document);
			// Applying the delta twice still leaves one attribute, because an existing attribute
			// and its value are kept as they are; a new attribute is added with a null value.
			if (!element.HasAttribute(Attribute))
			{
				element.AddAttribute(Attribute, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeltaAddAttribute()
		{
		}
	}
}
