using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where an attribute is removed from the given element.
    /// </summary>
	[Serializable]
    internal sealed class DeltaRemoveAttribute : IDelta
    {
        /// <summary>
        /// The element where the attribute should be removed.
        /// </summary>
        private IDeltaTarget _target;

        /// <summary>
        /// The attribute to remove.
        /// </summary>
        private string _attribute;

        /// <summary>
        /// Gets the target element to remove the attribute from.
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

        public string Attribute
        {
            get
            {
                return _attribute;
            }
            set
            {
                _attribute = value;
            }
        }

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.RemoveAttribute;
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
            // The target is resolved at apply time. Attribute is passed unchanged, and the element
            // decides what happens when it is absent.
            Target.Locate(document).RemoveAttribute(Attribute);
        }

        /// <summary>
        /// The server and browser forms are the same object, so the Target and Attribute sent are
        /// exactly those applied.
        /// </summary>
        public IDelta GetClientVersion()
        {
            return this;
        }
    }
}
