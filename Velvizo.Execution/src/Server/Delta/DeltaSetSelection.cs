/*
 * A delta that writes Text into the located element's value attribute and records ValueKey on that
 * element; the client receives this same object.
 */
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	internal sealed class DeltaSetSelection : IDelta
	{
		public IDeltaTarget Target { get; set; }
		public string ValueKey { get; set; }
		public string Text { get; set; }
		public DeltaType DeltaType { get { return DeltaType.SetSelection; } }
		public bool SendAfterLoad()
		{
			return true;
		}
		public void Apply(VirtualDocument document)
		{
			VirtualElement element = Target.Locate(document);
			element.EditAttribute(@"value", Text);
			element.ValueKey = ValueKey;
		}
		public IDelta GetClientVersion()
		{
			return this;
		}
	}
}
