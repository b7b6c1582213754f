/*
 * A text node in the virtual DOM that holds its raw inner HTML and has no element id. Compiling,
 * emailing and printing all write it through VirtualDocumentPrinter.Print in the same way, and the
 * prefix argument is ignored.
 */
namespace Velvizo.Execution.Server.VirtualDom
{
    using System.Runtime.CompilerServices;
    using System.Text;
    using HtmlAgilityPack;

    [System.Serializable]
    public sealed class VirtualText : IVirtualNode
    {
        public HtmlNodeType NodeType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return HtmlNodeType.Text; }
        }
        public string InnerHTML { get; set; }

        /// <summary>
        /// Null because text nodes carry no element id.
        /// </summary>
        public string ElementId => null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Compile(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Email(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Print(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this);
        }
    }
}
