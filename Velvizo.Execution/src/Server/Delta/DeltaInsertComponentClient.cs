using System;
using Velvizo.Execution.Server.VirtualDom;
using System.Text;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where a new node (an component) is inserted at a given position at the given element.
    /// </summary>
	[Serializable]
    internal sealed class DeltaInsertComponentClient : IDelta
    {
        /// <summary>
        /// The element where the component should be inserted.
        /// </summary>
        private IDeltaTarget _target;

        /// <summary>
        /// The position where the component should be inserted.
        /// </summary>
        private int _position;

        /// <summary>
        /// The name of the component that should be inserted.
        /// </summary>
        private string _name;

        /// <summary>
        /// The HTML of the component that should be inserted.
        /// </summary>
        private string _html;

        /// <summary>
        /// Determines whether this delta should be sent on response to the initial load.
        /// </summary>
        private bool _onAfterLoad;

        /// <summary>
        /// The prefix used for the inserted content.
        /// </summary>
        private int _prefix;

        /// <summary>
        /// Gets the type of the delta.
        /// </summary>
        public DeltaType DeltaType
        {
            get
            {
                return DeltaType.InsertComponent;
            }
        }

        /// <summary>
        /// Gets the target element to insert the component at.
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

        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string OuterHTML
        {
            get
            {
                return _html;
            }
            set
            {
                _html = value;
            }
        }

        public bool OnAfterLoad
        {
            get
            {
                return _onAfterLoad;
            }
            set
            {
                _onAfterLoad = value;
            }
        }

        public int ContentPrefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                _prefix = value;
            }
        }

        /// <summary>
        /// Returning false means this delta is dropped when the flush type is not Complete.
        /// </summary>
        public bool SendAfterLoad()
        {
            return false;
        }

        /// <summary>
        /// This copies its values from the server delta. Node must be set there, because its
        /// TagName and Print are read here.
        /// </summary>
        public DeltaInsertComponentClient(DeltaInsertComponent delta)
        {
            Target = delta.Target;
            Position = delta.Position;
            Name = delta.Node.TagName;
            OnAfterLoad = delta.OnAfterLoad;
            ContentPrefix = delta.ContentPrefix;
            // The HTML is printed once, when this object is built. Later edits to the server
            // delta's Node do not reach this copy.
            OuterHTML = BuildHTML(delta);
        }

        private string BuildHTML(DeltaInsertComponent delta)
        {
            StringBuilder builder = new StringBuilder();
            // The same prefix stored in ContentPrefix is passed to Print, so the printed markup
            // and the sent prefix come from one value.
            delta.Node.Print(builder, delta.ContentPrefix);
            return builder.ToString();
        }

        /// <summary>
        /// Applies this delta over the specified DOM. Not valid on client-side.
        /// </summary>
        public void Apply(VirtualDocument document)
        {
            // This form exists only to be sent to the browser. Applying it to the server tree
            // always throws, so only the server form may be applied.
            throw new InvalidOperationException("Should not apply Insert Component Client-side Version");
        }

        public IDelta GetClientVersion()
        {
            // This is already the browser form, so it returns itself and is not converted again.
            return this;
        }
    }
}
