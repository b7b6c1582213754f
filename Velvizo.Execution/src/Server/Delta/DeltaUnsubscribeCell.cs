/*
 * A delta naming a cell event to unsubscribe from; Apply locates the target without using it, and
 * the client gets this same object.
 */
using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaUnsubscribeCell : IDelta
	{
		public IDeltaTarget Target { get; set; }
		public string EventName { get; set; }
		public bool SendAfterLoad()
		{
			return true;
		}
		public DeltaType DeltaType
		{
			get { return DeltaType.UnsubscribeCellEvent; }
		}
		public void Apply(VirtualDocument document)
		{
			Target.Locate(document);
		}

		public IDelta GetClientVersion()
		{
			return this;
		}
	}
}
