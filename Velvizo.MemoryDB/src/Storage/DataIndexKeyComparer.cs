/*
 * Orders index keys position by position, applying each position's Descending flag from the index
 * specs so one index can mix ascending and descending columns. Only the first min(x.Length,
 * y.Length) positions are compared, so a shorter key ties with any longer key that starts with the
 * same values.
 */
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.MemoryDB.Storage
{
    /// <summary>
    /// Provides functionality to compare two index keys
    /// </summary>
    internal sealed class DataIndexKeyComparer : IComparer<DataIndexKey>
    {
        #region members

        private readonly IIndexSpecs _specs;

        #endregion

        #region construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndexKeyComparer(IIndexSpecs specs)
        {
            _specs = specs;
        }
        #endregion

        #region public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(DataIndexKey x, DataIndexKey y)
        {
            int length = Math.Min(x.Length, y.Length);
            for (int i = 0; i < length; i++)
            {
                // Positions must have at least as many entries as the shorter key, or this
                // indexing throws.
                var descending = _specs.Positions[i].Descending;
                var factor = GetDescendingFactor(descending);

                var left = x.GetValue(i);
                var right = y.GetValue(i);
                var result = Compare(left, right, factor);

                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int Compare(Cell left, Cell right, int factor)
        {
            if (left == null && right == null)
            {
                return 0;
            }

            // Null sorts before any value when ascending (factor 1 returns -1) and after it when
            // descending (factor -1 returns 1).
            if (left == null)
            {
                return -factor;
            }

            if (right == null)
            {
                return factor;
            }


            // Multiplying by -1 reverses the cell's own ordering for descending positions.
            return factor * left.CompareTo(right);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetDescendingFactor(bool descending)
        {
            if (descending)
            {
                return -1;
            }
            return 1;
        }
        #endregion
    }
}
