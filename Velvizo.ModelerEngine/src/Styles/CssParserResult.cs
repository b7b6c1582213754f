using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Represents the result of a parse operation.
    /// </summary>
    internal sealed class CssParserResult
    {
        /// <summary>Stores the value for the <see cref="Root" /> property.</summary>
        CssNode _root;

        /// <summary>
        /// Gets or sets the root of the Css abstract selector tree.
        /// </summary>
        public CssNode Root
        {
            // Parse always sets both Root and Errors to non-null values.
            get => _root;
            set => _root = value;
        }
        /// <summary>
        /// Gets or sets the list of parser errors.
        /// </summary>
        public List<string> Errors { get; set; } 
    }
}
