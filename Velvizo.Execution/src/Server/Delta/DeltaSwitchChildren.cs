/*
 * A delta that exchanges the children at positions Index1 and Index2 of the target element,
 * reports itself as SwitchSiblings, and is forwarded to the client unchanged.
 */
using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaSwitchChildren : IDelta
	{
		public DeltaType DeltaType
		{
			get { return DeltaType.SwitchSiblings; }
		}
		public IDeltaTarget Target { get; set; }

		public int Index1 { get; set; }

		public int Index2 { get; set; }

		public bool SendAfterLoad()
		{
			return false;
		}
		public void Apply(VirtualDocument document)
		{
			Target.Locate(document).SwapChildren(Index1, Index2);
		}


		public IDelta GetClientVersion()
		{
			return this;
		}
	}
}
