/*
 * Represents an HTML comment in the virtual DOM. It reports the Comment node type, keeps its
 * markup as a plain string in OuterHtml, and has no element id, so it never enters a document's id
 * map.
 */
using System;
using System.Text;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable()]
    public sealed class VirtualComment : IVirtualNode
    {
        public HtmlAgilityPack.HtmlNodeType NodeType
        {
            get { return HtmlAgilityPack.HtmlNodeType.Comment; }
        }

        private string _comment;
        public string OuterHtml
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }

        public string ElementId
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The prefix is ignored here and in Email and Compile, so all three output modes write the
        /// comment the same way.
        /// </summary>
        public void Print(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this);
        }


        public void Email(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this);
        }


        public void Compile(StringBuilder builder, int prefix)
        {
            VirtualDocumentPrinter.Print(builder, this);
        }
    }
}
