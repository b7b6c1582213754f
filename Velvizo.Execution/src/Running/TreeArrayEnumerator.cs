/*
 * Enumerates the child pairs of a TreeArray by wrapping its SortedDictionary enumerator, in
 * subscript order. A leaf has no dictionary, so the wrapped enumerator stays null and the sequence
 * is empty instead of throwing. Whether there is anything to wrap is settled once, in the
 * constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Running
{
    public sealed class TreeArrayEnumerator : IEnumerator<KeyValuePair<Cell, ITreeArray>>
    {
        private readonly IEnumerator<KeyValuePair<Cell, ITreeArray>> _baseEnumerator;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal TreeArrayEnumerator(TreeArray tree)
        {
            // The check runs only at construction, so children added to an empty node later are
            // not seen by this enumerator.
            if (tree.ChildrenCount > 0)
                _baseEnumerator = tree.GetInternalTree().GetEnumerator();
        }

        /// <summary>
        /// With no wrapped enumerator, Current returns the default pair: a null key and a null
        /// tree.
        /// </summary>
        public KeyValuePair<Cell, ITreeArray> Current { [MethodImpl(MethodImplOptions.NoInlining)] get => _baseEnumerator == null ? default : _baseEnumerator.Current; }

        object IEnumerator.Current { [MethodImpl(MethodImplOptions.NoInlining)] get => Current; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool MoveNext()
        {
            // An empty node reports false at once, ending any foreach loop.
            return _baseEnumerator != null && _baseEnumerator.MoveNext();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // Reset is forwarded to the wrapped enumerator, and does nothing for an empty node.
            _baseEnumerator?.Reset();
        }
    }
}
