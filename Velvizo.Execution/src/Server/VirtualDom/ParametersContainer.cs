/*
 * Registers ParameterBag instances in a concurrent dictionary keyed by a generated id. A bag
 * created for one target can later be fetched by that key for the same target, then removed.
 */
using Velvizo.Execution.Server.Front;
using System;
using System.Collections.Concurrent;

namespace Velvizo.Execution.Server.VirtualDom
{
    [Serializable]
    internal sealed class ParametersContainer
    {
        private readonly ConcurrentDictionary<string, ParameterBag> _parameterBags;

        public ParameterBag CreateParameterBag(long targetId)
        {
            var id = Connections.GenerateId();
            var bag = new ParameterBag(id, targetId);
            _parameterBags.TryAdd(id, bag);
            return bag;
        }

        /// <summary>
        /// A bag is returned only when the key exists and the bag's TargetObjectId equals targetId.
        /// A key found with a different target yields false and a null bag.
        /// </summary>
        public bool TryGetParameterBag(string key, long targetId, out ParameterBag bag)
        {
            if (_parameterBags.TryGetValue(key, out bag) && bag.TargetObjectId == targetId)
            {
                return true;
            }
            else
            {
                bag = null;
                return false;
            }
        }

        public int Count
        {
            get { return _parameterBags.Count; }
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public void DisposeParameterBag(string key)
        {
            _parameterBags.TryRemove(key, out _);
        }

        public ParametersContainer()
        {
            _parameterBags = new ConcurrentDictionary<string, ParameterBag>();
        }
    }
}
