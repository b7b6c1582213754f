/*
 * Converts an HtmlAgilityPack document into a tree of virtual nodes by walking it recursively from
 * the document node. Elements become VirtualElement, text becomes VirtualText, and any other node
 * is expected to be a comment and is kept as raw outer HTML. Elements marked
 * data-execution="component" collapse into an empty placeholder div. Every element in the tree
 * receives the root VirtualDocument as its parent, not its enclosing element.
 */
namespace Velvizo.Execution.Server.VirtualDom
{
    using System;
    using System.Runtime.CompilerServices;
    using HtmlAgilityPack;
    using Velvizo.Extensibility.Operation;

    public static class VirtualNodeFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VirtualDocument CreateVirtualDocument(HtmlDocument document)
        {
            return CreateVirtualDocument(document.DocumentNode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IVirtualNode CreateVirtualNode(HtmlNode node, VirtualDocument parent)
        {
            switch(node.NodeType)
            {
                case HtmlNodeType.Element:
                    return CreateVirtualElement(node, parent);
                case HtmlNodeType.Text:
                    return CreateVirtualText(node);
                default:
                    // Any node that is neither an element nor text goes through a check against
                    // HtmlNodeType.Comment before it is stored as a comment.
                    Cell.CheckExpectedValue(HtmlNodeType.Comment, node.NodeType);
                    return CreateVirtualComment(node);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static VirtualComment CreateVirtualComment(HtmlNode node)
        {
            return new VirtualComment { OuterHtml = node.OuterHtml };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static VirtualText CreateVirtualText(HtmlNode node)
        {
            return new VirtualText { InnerHTML = node.InnerHtml };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static VirtualElement CreateVirtualElement(HtmlNode node, VirtualDocument parent)
        {
            if (IsComponentNode(node))
            {
                // Component markers are not copied: their own attributes and children are dropped
                // in favour of a fixed div.
                return CreateDivComponent(node, parent);
            }
            return CreateRegularVirtualElement(node, parent);     
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static VirtualElement CreateDivComponent(HtmlNode node, VirtualDocument parent)
        {
            const string div = "div";
            // The constructor gets the source node's id, while the emitted id attribute comes from
            // data-component-id: data-component-id="grid1" gives id="grid1", and an absent or
            // empty value adds no id.
            VirtualElement element = new VirtualElement(node.Id, parent, div);
            element.AddAttribute("data-execution", "component");
            string nodeId = node.GetAttributeValue("data-component-id", null);
            if (!string.IsNullOrEmpty(nodeId))
            {
                element.AddAttribute("id", nodeId);   
            }
            return element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static VirtualElement CreateRegularVirtualElement(HtmlNode node, VirtualDocument parent)
        {
            VirtualElement element = new VirtualElement(node.Id, parent, node.Name);
            foreach (HtmlAttribute attribute in node.Attributes)
            {
                element.EditAttribute(attribute.Name, attribute.Value);
            }
            foreach (HtmlNode child in node.ChildNodes)
            {
                // The root document, not this element, is passed down as the parent of every
                // descendant.
                element.AddNode(CreateVirtualNode(child, parent));
            }
            return element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsComponentNode(HtmlNode node)
        {
            // Contains is checked first so the indexer is read only when the attribute exists; the
            // value must equal "component" exactly, case included.
            return node.Attributes.Contains("data-execution") && node.Attributes["data-execution"].Value == "component";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static VirtualDocument CreateVirtualDocument(HtmlNode node)
        {
            VirtualDocument root = new VirtualDocument();
            foreach (HtmlNode child in node.ChildNodes)
            {
                root.AddNode(CreateVirtualNode(child, root));
            }
            return root;
        }
    }
}
