/*
 * Returns a plugin for a file and class name. It serves the plugin from the cache when present and
 * otherwise creates it through the factory.
 */
using Velvizo.Extensibility.Interfaces;

namespace Velvizo.Extensibility.Operation
{
    internal sealed class PluginLoader
    {
        private readonly PluginFactory _factory;
        private readonly PluginCache _cache;
        internal PluginLoader()
        {
            _factory = new PluginFactory();
            _cache = new PluginCache();
        }
        public IExecutionPlugin LoadPlugin(string filename, string className)
        {
            IExecutionPlugin plugin;
            if (_cache.FindPlugin(filename, className, out plugin))
            {
                return plugin;
            }
            plugin = _factory.CreatePlugin<IExecutionPlugin>(filename, className);
            // Only plugins reporting KeepCacheCopy are stored; others are created anew on every
            // call.
            if (plugin.KeepCacheCopy)
            {
                _cache.StorePlugin(filename, className, plugin);
            }
            return plugin;
        }
    }
}
