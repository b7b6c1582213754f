/*
 * Keeps plugin instances in a two-level dictionary, first by key1 and then by key2. It has no
 * locking of its own; PluginManager serializes calls. Storing under an existing key pair replaces
 * the old instance.
 */
using Velvizo.Extensibility.Interfaces;
using System.Collections.Generic;

namespace Velvizo.Extensibility.Operation
{
    internal sealed class PluginCache
    {
        private readonly Dictionary<string, Dictionary<string, IExecutionPlugin>> _cache;
        internal PluginCache()
        {
            _cache = new Dictionary<string, Dictionary<string, IExecutionPlugin>>();
        }
        public bool FindPlugin(string key1, string key2, out IExecutionPlugin plugin)
        {
            plugin = null;
            Dictionary<string, IExecutionPlugin> dict;
            // The short-circuit leaves plugin null when key1 is unknown.
            return _cache.TryGetValue(key1, out dict) && dict.TryGetValue(key2, out plugin);
        }
        public void StorePlugin(string key1, string key2, IExecutionPlugin plugin)
        {
            Dictionary<string, IExecutionPlugin> dict;
            if (!_cache.TryGetValue(key1, out dict))
            {
                dict = new Dictionary<string, IExecutionPlugin>();
                _cache.Add(key1, dict);
            }
            // Removing first lets Add overwrite an existing entry instead of throwing on a
            // duplicate key.
            dict.Remove(key2);
            dict.Add(key2, plugin);
        }
    }
}
