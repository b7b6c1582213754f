using System.Globalization;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// A target to a table row.
    /// </summary>
    [System.Serializable]
    internal sealed class TableRowTarget : IDeltaTarget
    {
        public int Prefix { get; set; }
        public string ElementId { get; set; }
        public int Row { get; set; }

        /// <summary>
        /// Gets the delta's description.
        /// </summary>
        public string GetDescription()
        {
            // Uses the installed UI culture, like the cell description; e.g. "Table(grid).Row(4)".
            return
                "Table(" +
                ElementId + ").Row(" +
                Row.ToString(CultureInfo.InstalledUICulture) +
                ")";
        }

        /// <summary>
        /// Gets this delta's type.
        /// </summary>
        public DeltaTargetType TargetType
        {
            get { return DeltaTargetType.TableRow; }
        }

        /// <summary>
        /// Tries to locate the element that this component references.
        /// </summary>
        public bool TryLocate(VirtualDocument document, out VirtualElement element)
        {
            if (document.TryGetElementById(ElementId, out VirtualElement parent))
            {
                // Returns the row from TryGetRow; element is null when the table or the row is not
                // found.
                if (parent.TryGetRow(Row, out element))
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
