/*
 * Wraps a VirtualElement so it can sit in a node tree under its own numbering prefix. The wrapper
 * reports itself as an Element and forwards printing, emailing and compiling to the wrapped
 * element.
 */
using System;
using System.Text;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable()]
    public sealed class VirtualComponent : IVirtualNode
    {
        private VirtualElement _targedComponent;
        public VirtualElement Component
        {
            get
            {
                return this._targedComponent;
            }
            set
            {
                this._targedComponent = value;
            }
        }

        /// <summary>
        /// Used in place of the caller's prefix in every output method, so the wrapped element is
        /// rendered with the component's prefix; Component must be set before any of them runs.
        /// </summary>
        private int _prefix;
        public int Prefix {
            get
            {
                return _prefix;
            }
            set
            {
                _prefix = value;
            }
        }

        public HtmlAgilityPack.HtmlNodeType NodeType
        {
            get { return HtmlAgilityPack.HtmlNodeType.Element; }
        }

        public void Email(StringBuilder builder, int prefix)
        {
            Component.Email(builder, Prefix);
        }

        public void Print(StringBuilder builder, int prefix)
        {
            Component.Print(builder, Prefix);
        }

        public void Compile(StringBuilder builder, int prefix)
        {
            Component.Compile(builder, Prefix);
        }
    }
}
