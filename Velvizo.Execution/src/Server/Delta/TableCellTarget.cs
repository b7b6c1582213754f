using System.Globalization;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{    
    /// <summary>
    /// A target to a table cell.
    /// </summary>
    [System.Serializable]
    internal sealed class TableCellTarget : IDeltaTarget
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
            get { return DeltaTargetType.TableCell; }
        }
        
        /// <summary>
        /// Gets the delta's description.
        /// </summary>
        public string GetDescription()
        {
            return GetDescriptionInternal(ElementId, Row, Col);
        }

        internal static string GetDescriptionInternal(
            string elementId, 
            int row, 
            int col)
        {
            // Row and column use the installed UI culture, so digit formatting can vary by
            // machine; e.g. "Table(grid).Cell(2, 3)".
            return 
                "Table(" + 
                elementId +  ").Cell(" +
                row.ToString(CultureInfo.InstalledUICulture) + ", " + 
                col.ToString(CultureInfo.InstalledUICulture) + ")";            
        }

        /// <summary>
        /// Tries to locate the element that this component references.
        /// </summary>
        public bool TryLocate(VirtualDocument document, out VirtualElement element)
        {
            if (document.TryGetElementById(ElementId, out VirtualElement parent))
            {
                // On success element is the cell found by TryGetCell; on any failure it is reset
                // to null.
                if (parent.TryGetCell(Row, Col, out element))
                    return true;
            }

            element = null;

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
