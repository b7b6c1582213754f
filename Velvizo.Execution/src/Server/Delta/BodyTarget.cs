/*
 * Resolves the element a delta applies to as the first child node of a virtual document, and only
 * when that node is an element. TryLocate reports a miss without throwing. Locate hands off to
 * DeltaCommon, which turns a miss into an ElementNotFoundException carrying the "[body]"
 * description.
 */
using Velvizo.Execution.Server.VirtualDom;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Delta
{
	internal sealed class BodyTarget : IDeltaTarget
	{
		/// <summary>
		/// Backing field of Prefix; nothing else in this class reads or writes it.
		/// </summary>
		private int index;

		public int Prefix { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.index; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.index = value; } }

		public string ElementId { [MethodImpl(MethodImplOptions.NoInlining)] get { return ""; } }

		public DeltaTargetType TargetType { [MethodImpl(MethodImplOptions.NoInlining)] get { return DeltaTargetType.Body; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDescription()
		{
			return "[body]";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryLocate(VirtualDocument document, out VirtualElement element)
		{
			if (document.ChildNodes.Count > 0)
			{
				element = document.ChildNodes[0] as VirtualElement;
				return element != null;
			}
			else
			{
				element = null;
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public VirtualElement Locate(VirtualDocument document)
		{
			return DeltaCommon.Locate(this, document);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BodyTarget()
		{
		}
	}
}
