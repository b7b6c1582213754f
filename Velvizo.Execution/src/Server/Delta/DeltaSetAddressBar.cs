using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where the browser address bar is set.
    /// </summary>
	[Serializable]
    internal sealed class DeltaSetAddressBar : IDelta
    {
        /// <summary>
        /// The target of the address bar.
        /// </summary>
        private IDeltaTarget _target;

        /// <summary>
        /// The address to set to the browser address bar.
        /// </summary>
        private string _address;

        /// <summary>
        /// Gets the target of the address bar.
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
        /// Gets the new address of the address bar.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.SetAddressBar;
            }
        }

        /// <summary>
        /// Applies this delta over the specified DOM.
        /// </summary>
        public void Apply(VirtualDocument document)
        {
        }

        /// <summary>
        /// The same object is sent to the browser unchanged.
        /// </summary>
        public IDelta GetClientVersion()
        {
            return this;
        }

        /// <summary>
        /// Returning true keeps this delta even in a filtered flush. Its Apply does nothing,
        /// because the address bar is not part of the server tree.
        /// </summary>
        public bool SendAfterLoad()
        {
            return true;
        }
    }
}
