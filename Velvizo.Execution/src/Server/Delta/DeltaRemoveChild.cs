using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{

    /// <summary>
    /// Represents a change where a child node is removed at a given position at the given element.
    /// </summary>
	[Serializable]
    internal sealed class DeltaRemoveChild : IDelta
    {
        /// <summary>
        /// The element where the child node should be removed.
        /// </summary>
        private IDeltaTarget _target;

        /// <summary>
        /// The index of the child node to remove.
        /// </summary>
        private int _index;

        /// <summary>
        /// Gets the target element to remove the node from.
        /// </summary>
        public IDeltaTarget Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.RemoveNode;
            }
        }

        /// <summary>
        /// This delta is left out of a flush that is not Complete.
        /// </summary>
        public bool SendAfterLoad()
        {
            return false;
        }

        /// <summary>
        /// Applies this delta over the specified DOM.
        /// </summary>
        public void Apply(VirtualDocument document)
        {
            // Index counts the target's children at the time this delta is applied. Earlier
            // removals or insertions on the same element shift it, so deltas must be applied in
            // queue order.
            Target.Locate(document).RemoveNodeAt(Index);
        }

        /// <summary>
        /// The same object is sent, so the browser must apply it in the same order for the index to
        /// match.
        /// </summary>
        public IDelta GetClientVersion()
        {
            return this;
        }
    }
}
