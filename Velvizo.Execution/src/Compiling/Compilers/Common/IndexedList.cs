/*
 * Stores values in insertion order and lets them be found either by a string name or by a long id,
 * each mapped to the value's position in the backing list. Add appends the value and records that
 * index under both keys, returning it; every lookup turns a key into an index and reads the list.
 * Nothing is ever removed, so recorded indexes stay valid.
 */
using System;
using System.Collections.Generic;
using Velvizo.Execution.Compiling.Deployment.Common;

namespace Velvizo.Execution.Compiling.Compilers.Common
{
    [Serializable]
    public sealed class IndexedList<T>
    {
        /// <summary>
        /// Backing store; the positions here are the indexes held by both maps.
        /// </summary>
        private readonly List<T> _list;
        private readonly Dictionary<string, int> _map;
        private readonly Dictionary<long, int> _idMap;
        public IndexedList()
        {
            _list = new List<T>();
            _map = new Dictionary<string, int>();
            _idMap = new Dictionary<long, int>();
        }
        public bool TryGetValue(string name, out T value)
        {
            if (_map.TryGetValue(name, out int idx))
            {
                value = _list[idx];
                return true;
            }
            value = default(T);
            return false;
        }
        public bool TryGetValueFromId(long id, out T value)
        {
            if (_idMap.TryGetValue(id, out int idx))
            {
                value = _list[idx];
                return true;
            }
            value = default(T);
            return false;
        }
        /// <summary>
        /// Unlike TryGetValue, a missing name throws KeyNotFoundException instead of returning
        /// false.
        /// </summary>
        public T GetFromName(string name)
        {
            return _list[_map[name]];
        }
        public T GetFromId(long id)
        {
            return _list[_idMap[id]];
        }
        /// <summary>
        /// Null values are rejected with ArgumentNullException, and because both maps use
        /// Dictionary.Add, a name or id already present throws ArgumentException.
        /// </summary>
        public int Add(long id, string name, T value)
        {
            CheckNonNull(value, Constants.Param_Value);
            long tempId;
            // An id of zero is replaced by the current count: adding to a list of three items with
            // id 0 registers id 3 for the new value at index 3.
            if (id == 0L)
            {
                //  Useful while building base classes
                tempId = _list.Count;
            }
            else
            {
                tempId = id;
            }
            int idx = _list.Count;
            _list.Add(value);
            _map.Add(name, idx);
            _idMap.Add(tempId, idx);
            return idx;
        }
        internal static void CheckNonNull(T value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
        public int Size
        {
            get { return _list.Count; }
        }
        public bool ContainsName(string name)
        {
            return _map.ContainsKey(name);
        }
        public bool ContainsId(long id)
        {
            return _idMap.ContainsKey(id);
        }
    }
}
