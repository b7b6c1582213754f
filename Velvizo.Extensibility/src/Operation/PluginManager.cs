/*
 * Global entry for loading plugins: one loader is created on first use, and each load, file access
 * included, runs under one lock, so calls run one at a time.
 */
using Velvizo.Extensibility.Interfaces;

namespace Velvizo.Extensibility.Operation
{
    public static class PluginManager
    {
        private static PluginLoader _loader;
        private static readonly object _myLock = new object();
        public static IExecutionPlugin LoadPlugin(string filename, string className)
        {
            lock (_myLock)
            {
                if (_loader==null) 
                { 
                    _loader = new PluginLoader(); 
                }
                return _loader.LoadPlugin(filename, className);
            }
        }
    }
}
