using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where the element id is set at the given element.
    /// </summary>
	[Serializable]
    internal sealed class DeltaSetElementId : IDelta
    {
        /// <summary>
        /// The element where the attribute should be set.
        /// </summary>
        private IDeltaTarget _target;

        /// <summary>
        /// The value of the attribute to set.
        /// </summary>
        private string _localId;

        /// <summary>
        /// Gets the target element to set the id at.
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

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.SetElementId;
            }
        }

        /// <summary>
        /// Gets the new local identifier of the element.
        /// </summary>
        public string LocalId
        {
            get
            {
                return _localId;
            }
            set
            {
                _localId = value;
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
            // The local id is written as the id attribute on the server copy, so later lookups by
            // id see the new value.
            Target.Locate(document).EditAttribute("id", LocalId);
        }

        /// <summary>
        /// The same object is sent to the browser unchanged.
        /// </summary>
        public IDelta GetClientVersion()
        {
            return this;
        }
    }
}
