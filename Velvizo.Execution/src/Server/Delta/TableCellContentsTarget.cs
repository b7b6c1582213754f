/*
 * Identifies, for a delta, the content inside one table cell. The table is found by element id and
 * the cell by row and column. The target resolves to the cell's first element or component child,
 * or to the cell itself when it has none. Its description reuses TableCellTarget's text, so it
 * reads the same as a plain cell target.
 */
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{    
    /// <summary>
    /// A target to a table cell's contents.
    /// </summary>
    [System.Serializable]
    internal sealed class TableCellContentsTarget : IDeltaTarget
    {
        public int Prefix { get; set; }
        public string ElementId { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        /// <summary>
        /// Gets this delta's type.
        /// </summary>
        public DeltaTargetType TargetType
        {
            get { return DeltaTargetType.TableCellContents; }
        }
        
        /// <summary>
        /// Gets the delta's description.
        /// </summary>
        public string GetDescription()
        {
            // Gives the same text as a cell target with these values, for example
            // "Table(grid).Cell(2, 3)".
            return TableCellTarget.GetDescriptionInternal(ElementId, Row, Col);
        }

        /// <summary>
        /// Tries to locate the element that this component references.
        /// </summary>
        public bool TryLocate(VirtualDocument document, out VirtualElement element)
        {
            if (document.TryGetElementById(ElementId, out VirtualElement parent))
            {
                if (parent.TryGetCell(Row, Col, out VirtualElement cell))
                {
                    // Falls back to the cell itself, so success depends only on finding the table
                    // and the cell.
                    if (TryGetFirstChildElement(cell, out VirtualElement child))
                        element = child;
                    else
                        element = cell;

                    return true;
                }
            }

            element = null;

            return false;
        }

        bool TryGetFirstChildElement(VirtualElement element, out VirtualElement child)
        {
            // Nodes that are neither components nor elements are skipped. A component resolves to
            // its Component element, not to the wrapper node.
            foreach (var node in element.ChildNodes)
            {
                if (node is VirtualComponent component)
                {
                    child = component.Component;
                    return true;
                }

                if (node is VirtualElement virtualElement)
                {
                    child = virtualElement;
                    return true;
                }
            }

            child = null;
            return false;
        }

        /// <summary>
        /// Locates the element associated with the delta.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public VirtualElement Locate(VirtualDocument document)
        {
            return DeltaCommon.Locate(this, document);
        }
    }
}
