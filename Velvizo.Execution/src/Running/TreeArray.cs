/*
 * Represents a tree in which each node holds a Cell value and an optional SortedDictionary of
 * child nodes keyed by Cell subscripts. The dictionary is created by EnsureChildren only on the
 * first insert, so a leaf keeps _children null and every reader checks for that. AddChild and
 * InsertBranch throw on a subscript that already exists, while AddChildWithValue and Merge reuse
 * it. CopyFrom and Merge call each other to copy a source tree into the matching subscripts.
 */
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Running
{
    [Serializable]
    public sealed class TreeArray: ITreeArray, IEnumerable<KeyValuePair<Cell, ITreeArray>>
    {
        /// <summary>
        /// This field backs RootValue.
        /// </summary>
        private Cell alm;
        private SortedDictionary<Cell, ITreeArray> _children;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return RootValue.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SortedDictionary<Cell, ITreeArray> GetInternalTree()
        {
            return _children;
        }

        public Cell RootValue { [MethodImpl(MethodImplOptions.NoInlining)] get => alm; [MethodImpl(MethodImplOptions.NoInlining)] set => alm = value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITreeArray AddChild(Cell subscript)
        {
            EnsureChildren();
            TreeArray tree = new TreeArray();
            // Dictionary.Add throws ArgumentException if the subscript already has a child.
            _children.Add(subscript, tree);
            return tree;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnsureChildren()
        {
            if (_children == null)
                _children = new SortedDictionary<Cell, ITreeArray>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Prune(Cell subscript)
        {
            // Does nothing when the node has no children or the subscript is absent.
            _children?.Remove(subscript);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Cell subscript)
        {
            if (_children == null)
                return false;
            return _children.ContainsKey(subscript);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITreeArray Child(Cell subscript)
        {
            // There is no null or missing-key guard, so callers must know that the child exists
            // (via Contains) or use TryGetChild.
            return _children[subscript];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetChild(Cell subscript, out ITreeArray tree)
        {
            if (_children == null)
            {
                tree = null;
                return false;
            }
            return _children.TryGetValue(subscript, out tree);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITreeArray AddChildWithValue(Cell subscript, Cell value)
        {
            if(!TryGetChild(subscript, out ITreeArray tree))
                tree = AddChild(subscript);
            // An existing child keeps its own children; only its value is overwritten.
            tree.RootValue = value;
            return tree;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertBranch(Cell subscript, ITreeArray branch)
        {
            EnsureChildren();
            // Stores the given branch object itself, unlike Merge, which copies into a node owned
            // by this tree.
            _children.Add(subscript, branch);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Merge(Cell subscript, ITreeArray other)
        {
            EnsureChildren();
            if (!_children.TryGetValue(subscript, out ITreeArray branch))
            {
                branch = new TreeArray();
                _children.Add(subscript, branch);
            }
            // The branch, whether new or existing, receives the other tree's value and children by
            // recursive merging.
            branch.CopyFrom(other);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyFrom(ITreeArray other)
        {
            // Children are merged, not replaced. Example: if this node has children {a} and other
            // has {b}, afterwards this node has {a, b}, and its value is overwritten by other's.
            RootValue = other.RootValue;
            if (other.ChildrenCount > 0)
            {
                EnsureChildren();
                // The cast throws InvalidCastException if this ITreeArray implementation does not
                // also enumerate its children as pairs.
                foreach (KeyValuePair<Cell, ITreeArray> item in (IEnumerable<KeyValuePair<Cell, ITreeArray>>)other)
                    Merge(item.Key, item.Value);
            }
        }
        public int ChildrenCount { [MethodImpl(MethodImplOptions.NoInlining)] get
        {
            if (_children == null)
                return 0;
            return _children.Count;
        } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator<KeyValuePair<Cell,ITreeArray>> IEnumerable<KeyValuePair<Cell, ITreeArray>>.GetEnumerator()
        {
            return new TreeArrayEnumerator(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new TreeArrayEnumerator(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell GetValue(Cell subscript)
        {
            // Returns null both when no child exists for the subscript and when that child's value
            // is null.
            if (_children == null)
                return null;
            if (_children.TryGetValue(subscript, out ITreeArray tree))
                return tree.RootValue;
            return null;
        }
    }
}
