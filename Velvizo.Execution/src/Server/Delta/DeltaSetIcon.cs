using System;
using Velvizo.Execution.Server.VirtualDom;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where the page icon is set.
    /// </summary>
	[Serializable]
    internal sealed class DeltaSetIcon : IDelta
    {
		/// <summary>
        /// The value of the href attribute to set.
        /// </summary>
        private string _href;

		/// <summary>
		/// The target element to set the attribute.
		/// </summary>
		private readonly IDeltaTarget _target; 

		/// <summary>
        /// Gets the href value of the icon link.
        /// </summary>
        public string HRef
        {
            get
            {
                return _href;
            }
            set
            {
                _href = value;
            }
        }

        /// <summary>
        /// Gets the target element to set the attribute.
        /// </summary>
        public IDeltaTarget Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.SetIcon;
            }
        }

        /// <summary>
        /// Constructs a new setting of the icon.
        /// </summary>
        public DeltaSetIcon()
        {
            // The target is always the body and is read-only, so every icon delta points at the
            // same place. Only HRef varies.
            _target = new BodyTarget();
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
        /// Returning true keeps this delta even in a filtered flush. Its Apply does nothing, so the
        /// server tree never holds the icon.
        /// </summary>
        public bool SendAfterLoad()
        {
            return true;
        }
    }
}
