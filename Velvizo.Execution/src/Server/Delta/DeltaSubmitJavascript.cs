/*
 * A delta that carries a Script for the client and is passed on as this same object.
 */
using Velvizo.Execution.Server.VirtualDom;
namespace Velvizo.Execution.Server.Delta
{
	internal sealed class DeltaSubmitJavascript : IDelta
	{
		public IDeltaTarget Target { get; set; }
		public string Script { get; set; }

		public DeltaType DeltaType { get { return DeltaType.SubmitJavascript; } }

		public bool SendAfterLoad()
		{
			return true;
		}
		/// <summary>
		/// Leaves the virtual document unchanged, and Target is not located here.
		/// </summary>
		public void Apply(VirtualDocument document)
		{
		}
		public IDelta GetClientVersion()
		{
			return this;
		}
	}
}
