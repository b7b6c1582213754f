/*
 * A delta target that finds an element by ElementId in a virtual document. TryLocate reports
 * failure through its result, while Locate delegates to DeltaCommon.Locate. Prefix holds the
 * child-document index that DocumentController.Apply stamps.
 */
using System;
using Velvizo.Execution.Server.VirtualDom;
namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class ElementTarget : IDeltaTarget
	{
		public int Prefix { get; set; }
		public string ElementId { get; set; }
		public string GetDescription()
		{
			return ElementId;
		}
		public DeltaTargetType TargetType { get { return DeltaTargetType.Element; } }
		public ElementTarget(string elementId)
		{
			ElementId = elementId;
		}
		public bool TryLocate(VirtualDocument document, out VirtualElement element)
		{
			return document.TryGetElementById(ElementId, out element);
		}
		public VirtualElement Locate(VirtualDocument document)
		{
			return DeltaCommon.Locate(this, document);
		}
	}
}
