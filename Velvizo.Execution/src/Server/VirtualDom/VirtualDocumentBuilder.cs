/*
 * Turns a static HTML string into a VirtualDocument. Build parses it with HtmlAgilityPack,
 * converts the parsed tree through VirtualNodeFactory, and stamps the package and form ids given
 * to the constructor; every call parses afresh and returns a new document.
 */
using HtmlAgilityPack;
using System.Collections.Generic;

namespace Velvizo.Execution.Server.VirtualDom
{
    public sealed class VirtualDocumentBuilder
    {
        private readonly string _staticHtml;
        private readonly long _packageId;
        private readonly long _formId;
        public VirtualDocumentBuilder(string staticHtml, long packageId, long formId)
        {
            // ElementsFlags is a static table shared by all HtmlAgilityPack parsing in the
            // process, so this drops any special parsing flag for wbr everywhere, not just for
            // this builder.
            HtmlNode.ElementsFlags.Remove("wbr");
            _staticHtml = staticHtml;
            _packageId = packageId;
            _formId = formId;
        }

        public VirtualDocument Build()
        {
            var htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(_staticHtml);
            var virtualDocument = VirtualNodeFactory.CreateVirtualDocument(htmlDocument);
            virtualDocument.PackageId = _packageId;
            virtualDocument.FormId = _formId;
            return virtualDocument;
        }
    }
}
