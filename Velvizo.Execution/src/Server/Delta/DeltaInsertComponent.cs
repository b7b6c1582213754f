using System;
using Velvizo.Execution.Server.VirtualDom;
using System.Globalization;

namespace Velvizo.Execution.Server.Delta
{
    /// <summary>
    /// Represents a change where a new node (an component) is inserted at a given position at the given element.
    /// </summary>
	[Serializable]
    internal sealed class DeltaInsertComponent : IDelta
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
        /// The component that should be inserted.
        /// </summary>
        private VirtualElement _node;

        /// <summary>
        /// The prefix to use for the inserted content.
        /// </summary>
        private int _prefix;

        /// <summary>
        /// Determines whether this delta should be sent on response to the initial load.
        /// </summary>
        private bool _onAfterLoad;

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

        public VirtualElement Node
        {
            get
            {
                return _node;
            }
            set
            {
                _node = value;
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
        /// Returning false means a flush that is not Complete drops this delta from the response.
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
            // The target is resolved against the document passed in, so the same delta can be
            // applied to any copy of the tree that holds a matching element.
            VirtualElement element = Target.Locate(document);
            Apply(element);
        }

        private void Apply(VirtualElement element)
        {
            // This writes the prefix onto Node itself, not onto a copy, before the wrapper is
            // built. Invariant culture keeps the value as plain digits whatever the server locale,
            // so 12 becomes "12".
            Node.EditAttribute("data-ie-prefix", ContentPrefix.ToString(CultureInfo.InvariantCulture));
            IVirtualNode child = BuildChildNode();

            // Position -1 means append after the last child. Any other value is passed to
            // InsertNode unchanged as the child index.
            if (Position == -1)
            {
                element.AddNode(child);
            }
            else
            {
                element.InsertNode(Position, child);
            }
        }

        /// <summary>
        /// The browser gets a form that carries the tag name and printed HTML instead of the
        /// element object.
        /// </summary>
        public IDelta GetClientVersion()
        {
            return new DeltaInsertComponentClient(this);
        }

        private IVirtualNode BuildChildNode()
        {
            // The inserted child is a wrapper that keeps both the element and its prefix, not the
            // bare element.
            return new VirtualComponent() { Component = Node, Prefix = ContentPrefix };
        }
    }
}
