/*
 * Inserts a prebuilt VirtualElement under a located parent, appending it when Position is -1 and
 * otherwise inserting it at that index. The server delta holds a live node and is not marked
 * serializable. GetClientVersion flattens it into DeltaInsertChildClient, which carries the tag
 * name and printed outer HTML as strings and cannot be applied to a virtual document.
 */
using Velvizo.Execution.Server.VirtualDom;
using System;
using System.Text;

namespace Velvizo.Execution.Server.Delta
{
    internal sealed class DeltaInsertChild : IDelta
    {
        public IDeltaTarget Target { get; set; }
        public int Position { get; set; }
        public VirtualElement Node { get; set; }
        public DeltaInsertChild()
        {
            // The default of -1 means "append at the end", so Position needs setting only when a
            // specific index is wanted.
            this.Position = -1;
        }
        public DeltaType DeltaType
        {
            get { return Delta.DeltaType.InsertElement; }
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public void Apply(VirtualDocument document)
        {
            VirtualElement element = this.Target.Locate(document);
            // This cast throws InvalidCastException if the located element is not an
            // IVirtualContainerNode.
            this.Apply((IVirtualContainerNode)element);
        }
        public IDelta GetClientVersion()
        {
            return new DeltaInsertChildClient(this);
        }
        private void Apply(IVirtualContainerNode parent)
        {
            if (this.Position == -1)
            {
                parent.AddNode(this.Node);
            }
            else
            {
                // Any value other than -1, including other negative numbers, goes straight to
                // InsertNode.
                parent.InsertNode(this.Position, this.Node);
            }
        }
    }
    [Serializable]
    internal sealed class DeltaInsertChildClient : IDelta
    {
        private IDeltaTarget _target;
        private string _name;
        private int _position;
        private string _outerHTML;
        public DeltaType DeltaType
        {
            get
            {
                return Delta.DeltaType.InsertElement;
            }
        }
        public IDeltaTarget Target
        {
            get { return _target; }
            set { this._target = value; }
        }
        public int Position
        {
            get { return _position; }
            set { this._position = value; }
        }
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
        public string OuterHTML
        {
            get { return this._outerHTML; }
            set { this._outerHTML = value; }
        }
        public bool SendAfterLoad()
        {
            return false;
        }
        public DeltaInsertChildClient(DeltaInsertChild delta)
        {
            this._target = delta.Target;
            this._position = delta.Position;
            // Node must be set before this constructor runs, because its tag name and markup are
            // read here. Later changes to the node do not alter the captured OuterHTML string.
            this._name = delta.Node.TagName;
            StringBuilder builder = new StringBuilder();
            delta.Node.Print(builder, 0);
            this._outerHTML = builder.ToString();
        }
        public void Apply(VirtualDocument document)
        {
            throw new InvalidOperationException();
        }
        public IDelta GetClientVersion()
        {
            return this;
        }
    }
}
