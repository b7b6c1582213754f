/*
 * A delta naming a cell event to subscribe to; the client gets this same object, and no virtual
 * document state is altered.
 */
using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaSubscribeCell : IDelta
	{
		public IDeltaTarget Target { get; set; }
		public string EventName { get; set; }
		public bool SendAfterLoad()
		{
			return true;
		}

		public DeltaType DeltaType
		{
			get { return DeltaType.SubscribeCellEvent; }
		}
		public void Apply(VirtualDocument document)
		{
			// The located element is discarded, so only the lookup runs.
			Target.Locate(document);
		}

		public IDelta GetClientVersion()
		{
			return this;
		}
	}
}
