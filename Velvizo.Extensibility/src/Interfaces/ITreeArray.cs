/*
 * Declares a tree node that holds a root Cell value plus children keyed by Cell subscripts. It
 * enumerates as subscript–child pairs, and its children are exposed as a SortedDictionary, so they
 * are kept in key order.
 */
using System.Collections.Generic;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Extensibility.Interfaces
{
    public interface ITreeArray : IEnumerable<KeyValuePair<Cell, ITreeArray>>
    {
        Cell RootValue { get; set; }
        int ChildrenCount { get; }
        ITreeArray Child(Cell subscript);
        bool TryGetChild(Cell subscript, out ITreeArray array);
        Cell GetValue(Cell subscript);
        ITreeArray AddChild(Cell subscript);
        ITreeArray AddChildWithValue(Cell subscript, Cell value);
        void Prune(Cell subscript);
        bool Contains(Cell subscript);
        void Merge(Cell subscript, ITreeArray other);
        void CopyFrom(ITreeArray other);
        SortedDictionary<Cell, ITreeArray> GetInternalTree();
    }
}
