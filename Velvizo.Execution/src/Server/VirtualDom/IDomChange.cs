/*
 * A change that applies itself to a virtual document.
 */
namespace Velvizo.Execution.Server.VirtualDom
{
	public interface IDomChange
	{
		void Apply(VirtualDocument document);
	}
}
