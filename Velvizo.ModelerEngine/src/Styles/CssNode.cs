using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Represents a Css node in an abstract Css selector tree.
    /// </summary>
    internal sealed class CssNode
    {
        /// <summary>
        /// Represents the current selector, if any.
        /// </summary>
        string _selector;
        /// <summary>
        /// Represents the current property set for this node.
        /// </summary>
        readonly Dictionary<string, string> _propertySet;
        /// <summary>
        /// Represents the child nodes.
        /// </summary>
        readonly List<CssNode> _children;
        /// <summary>
        /// Gets or sets the current selector.
        /// </summary>
        public string Selector
        {
            // The selector is null for the root node, which holds top-level properties and
            // selectors.
            get => _selector;
            set => _selector = value;
        }
        /// <summary>
        /// Gets the current property set.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get => _propertySet;
        }
        /// <summary>
        /// Gets the child nodes, if any.
        /// </summary>
        public List<CssNode> Children
        {
            get => _children;
        }
        /// <summary>
        /// Creates an instance of this type.
        /// </summary>
        public CssNode()
        {
            // Both collections are created up front, so callers can read Properties and Children
            // without null checks.
            _propertySet = new Dictionary<string, string>();
            _children = new List<CssNode>();
        }
    }
}
