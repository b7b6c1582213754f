/*
 * Virtual document node with an HTML node type that writes itself into a StringBuilder in print,
 * email and compile forms, given an integer prefix.
 */
using HtmlAgilityPack;
using System.Text;

namespace Velvizo.Execution.Server.VirtualDom
{
	public interface IVirtualNode
	{
		HtmlNodeType NodeType { get; }
		void Print(StringBuilder builder, int prefix);
		void Email(StringBuilder builder, int prefix);
		void Compile(StringBuilder builder, int prefix);
	}
}
