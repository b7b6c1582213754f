/*
 * Virtual node whose children are exposed read-only; through this interface they change only by
 * append, insert at an index or removal at an index.
 */
using System.Collections.Generic;

namespace Velvizo.Execution.Server.VirtualDom
{
	public interface IVirtualContainerNode : IVirtualNode
	{
		IReadOnlyList<IVirtualNode> ChildNodes { get; }
		void AddNode(IVirtualNode node);
		void InsertNode(int index, IVirtualNode node);
		void RemoveNodeAt(int index);
	}
}
