using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where a class is removed from the given element.
    /// </summary>
	[Serializable]
    internal sealed class DeltaRemoveClass : IDelta
    {
        /// <summary>
        /// The element where the class should be removed.
        /// </summary>
        private IDeltaTarget _target;
        /// <summary>
        /// The class to remove.
        /// </summary>
        private string _className;

        /// <summary>
        /// Gets the target element to remove the class from.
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

        public string ClassName
        {
            get
            {
                return _className;
            }
            set
            {
                _className = value;
            }
        }

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.RemoveClass;
            }
        }

        /// <summary>
        /// Applies this delta over the specified DOM.
        /// </summary>
        public void Apply(VirtualDocument document)
        {
            // The target is resolved at apply time. Only the one class name given is passed to the
            // element.
            Target.Locate(document).RemoveClass(ClassName);
        }

        /// <summary>
        /// The same object is sent to the browser unchanged.
        /// </summary>
        public IDelta GetClientVersion()
        {
            return this;
        }

        /// <summary>
        /// This delta is left out of a flush that is not Complete.
        /// </summary>
        public bool SendAfterLoad()
        {
            return false;
        }
    }
}
