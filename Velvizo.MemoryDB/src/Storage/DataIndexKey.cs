/*
 * Holds the ordered cell values that make up one index key and gives them value semantics. Equals,
 * == and != all come down to a position-by-position comparison of the array, and GetHashCode
 * combines the cells in the same order, so keys built from separate arrays with equal cells can
 * match in hash-based collections. A null cell is a valid component: it hashes to 0, prints as
 * NULL, and makes IsNull report the whole key as null.
 */
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Velvizo.MemoryDB.Storage
{
    /// <summary>
    /// Represents the value of one index key
    /// </summary>
    internal sealed class DataIndexKey
    {
        #region members

        /// <summary>
        /// Stored as given, not copied, so later changes to the caller's array show through this
        /// key and its hash.
        /// </summary>
        private readonly Cell[] _values;

        #endregion

        #region construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataIndexKey(Cell[] values)
        {
            _values = values;
        }

        #endregion

        #region public properties

        public int Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _values.Length; }
        }

        #endregion

        #region public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Cell GetValue(int index)
        {
            return _values[index];
        }

        /// <summary>
        /// Evaluates if the current key is equal to the given one
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEqualTo(DataIndexKey other)
        {
            // Precondition: other is non-null; Equals and the == operator screen out null before
            // reaching here. Keys of different lengths are never equal, even when one is a prefix
            // of the other, unlike DataIndexKeyComparer, which returns 0 for a matching prefix.
            if (_values.Length != other._values.Length)
            {
                return false;
            }

            for (int i = 0; i < _values.Length; i++)
            {
                if (_values[i] != other._values[i])
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // Both operands are typed object here, so this is a reference check, not the ==
            // overload below, and it short-circuits identical instances.
            if (this == obj)
            {
                return true;
            }

            if (obj is DataIndexKey other)
            {
                return IsEqualTo(other);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Seed 23, then multiply by 31 and add each position's hash; for cells hashing to 5
            // and 7 this gives (23*31+5)*31+7 = 22265. Order matters, so (a, b) and (b, a) usually
            // hash differently.
            int hash = 23;
            for (int i = 0; i < _values.Length; i++)
            {
                hash = hash * 31 + GetHashCodePosition(i);
            }
            return hash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetHashCodePosition(int index)
        {
            var value = _values[index];
            if (value is null)
            {
                return 0;
            }
            else
            {
                return value.GetHashCode();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(DataIndexKey left, DataIndexKey right)
        {
            // Two null keys are equal; a null right side goes to Equals, which returns false
            // because null fails the type test.
            if (left is null)
            {
                return right is null;
            }
            else
            {
                return left.Equals(right);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(DataIndexKey left, DataIndexKey right)
        {
            return !(left == right);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNull()
        {
            // True when any component is null, not only when all are; an empty key returns false.
            foreach (var value in _values)
            {
                if (value == null)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Join(", ", GetTextValues());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] GetTextValues()
        {
            var texts = new string[_values.Length];
            for (int i = 0; i < _values.Length; i++)
            {
                texts[i] = GetTextValue(i);
            }
            return texts;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTextValue(int index)
        {
            var value = _values[index];
            if (value is null)
            {
                return "NULL";
            }
            else
            {
                return value.ToString();
            }
        }

        #endregion
    }
}
