/*
 * A delta that swaps rows Row1 and Row2 of the element with a given id in the virtual document,
 * then forwards itself to the client unchanged.
 */
using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
	[Serializable]
	internal sealed class DeltaSwapRows : IDelta
	{
		public IDeltaTarget Target { get; private set; }

		public int Row1 { get; set; }

		public int Row2 { get; set; }

		public bool SendAfterLoad()
		{
			return false;
		}
		/// <summary>
		/// Target can only be set here, and it is always an element looked up by id.
		/// </summary>
		public DeltaSwapRows(string elementId)
		{
			Target = new ElementTarget(elementId);
		}

		public DeltaType DeltaType
		{
			get { return DeltaType.SwapTableRows; }
		}

		public void Apply(VirtualDocument document)
		{
			Target.Locate(document).SwapRows(Row1, Row2);
		}

		public IDelta GetClientVersion()
		{
			return this;
		}
	}
}
