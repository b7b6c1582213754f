using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where a new row is inserted at a given position in the given table.
    /// </summary>
    [Serializable]
    internal sealed class DeltaInsertRow : IDelta
    {
        /// <summary>
        /// The table where the row should be inserted.
        /// </summary>
        private IDeltaTarget _target;

        /// <summary>
        /// The index of the row.
        /// </summary>
        private int _row;

        /// <summary>
        /// The amount of columns in the row.
        /// </summary>
        private int _columns;

        /// <summary>
        /// Gets the target table to insert the row at.
        /// </summary>
        public IDeltaTarget Target
        {
            get
            {
                return _target;
            }
            private set
            {
                _target = value;
            }
        }

        public int Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
            }
        }


        public int Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }

        /// <summary>
        /// The target is always found by element id. The setter is private, so the table cannot be
        /// changed after construction.
        /// </summary>
        public DeltaInsertRow(string elementId)
        {
            Target = new ElementTarget(elementId);
        }

        /// <summary>
        /// This delta is left out of a flush that is not Complete.
        /// </summary>
        public bool SendAfterLoad()
        {
            return false;
        }

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.InsertTableRow;
            }
        }

        /// <summary>
        /// Applies this delta over the specified DOM.
        /// </summary>
        public void Apply(VirtualDocument document)
        {
            // Row and Columns are passed unchanged to the table, which handles the range. The
            // target must resolve to an element in the document.
            Target.Locate(document).InsertRow(Row, Columns);
        }

        public IDelta GetClientVersion()
        {
            // The same object is sent to the browser, so Row and Columns must mean the same thing
            // on both sides.
            return this;
        }
    }
}
