/*
 * Holds an ordered list of Cell values under a string key. It also carries the id of the object
 * they are meant for and an AutoDispose flag that this class only stores.
 */
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable]
    public sealed class ParameterBag
    {
        public const int FileTargetId = -1;

        private readonly List<Cell> _values;

        public long TargetObjectId { get; set; }
        public string Key { get; private set; }
        public bool AutoDispose { get; set; }

        public ParameterBag(string key, long targetObjectId)
        {
            _values = new List<Cell>();
            Key = key;
            TargetObjectId = targetObjectId;
        }
        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>
        /// Index must lie between 0 and Count - 1, or the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Cell GetValue(int index)
        {
            return _values[index];
        }

        public void Add(Cell value)
        {
            _values.Add(value);
        }
    }
}
