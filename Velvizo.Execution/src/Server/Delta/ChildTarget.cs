/*
 * Resolves a delta's element as one child of a parent that is found by id in a virtual document,
 * with the child's position held in Index. TryLocate finds the parent and treats an Index of -1 as
 * the last child. LocateIndex then turns that child into an element, unwrapping a component node
 * to its component element. Locate wraps TryLocate through DeltaCommon, so a miss throws with the
 * id:div[index] description.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class ChildTarget : IDeltaTarget
	{
		private int prefix;
		private string id;
		private int index;

		public int Prefix { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.prefix; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.prefix = value; } }

		public string ElementId { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.id; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.id = value; } }

		public int Index { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.index; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.index = value; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDescription()
		{
			// Invariant culture keeps the index digits the same in every locale, e.g. id "list"
			// and index 3 give "list:div[3]".
			return ElementId + ":div[" + Index.ToString(CultureInfo.InvariantCulture) + "]";
		}

		public DeltaTargetType TargetType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaTargetType.Child; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ChildTarget(string elementId, int index)
		{
			ElementId = elementId;
			Index = index;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryLocate(VirtualDocument document, out VirtualElement element)
		{
			// If no element has this parent id, the lookup fails here before any index is
			// examined.
			if (document.TryGetElementById(ElementId, out VirtualElement parent))
			{
				if (Index == -1)
				{
					// On an empty parent this passes -1, which fails the bounds check and reports
					// not found.
					return LocateIndex(parent, parent.ChildNodes.Count - 1, out element);
				}
				return LocateIndex(parent, Index, out element);
			}
			else
			{
				element = null;
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool LocateIndex(VirtualElement parent, int position, out VirtualElement element)
		{
			// Both bounds are checked before the index is used as a position.
			if (position >= 0 && parent.ChildNodes.Count > position)
			{
				IVirtualNode child = parent.ChildNodes[position];
				if (child is VirtualElement childElement)
				{
					element = childElement;
					return true;
				}
				// Any other kind of node at that position falls through to the not-found result.
				if (child is VirtualComponent component)
				{
					element = component.Component;
					return true;
				}
			}

			element = null;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public VirtualElement Locate(VirtualDocument document)
		{
			return DeltaCommon.Locate(this, document);
		}
	}
}
