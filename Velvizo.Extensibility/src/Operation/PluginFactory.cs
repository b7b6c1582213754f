/*
 * Loads a named type from an assembly in the Plugins folder and creates an instance of it.
 * CreatePlugin accepts only names made of ASCII letters, digits and dots, and appends .dll if it
 * is absent. It then loads the assembly and takes the first type whose simple or full name
 * matches. CollectPlugin checks that the type implements T before creating it. Validation failures
 * surface as ArgumentException with a message.
 */
using System;
using System.IO;
using System.Reflection;

namespace Velvizo.Extensibility.Operation
{
    internal sealed class PluginFactory
    {
        public const string PluginFolder = "Plugins";
        public T CreatePlugin<T>(string filename, string typeName)
        {
            string error;
            if (!IsValidName(filename, out error))
            {
                throw new ArgumentException(error);
            }
            // The folder is relative, so the path resolves against the current working directory;
            // filename "Charts" becomes Plugins/Charts.dll.
            string path = Path.Combine(PluginFolder, GetAdjustedName(filename));
            if (!File.Exists(path))
            {
                error = string.Format("The file '{0}' was not found.", path);
                throw new ArgumentException(error);
            }
            var assembly = Assembly.LoadFrom(path);
            Type[] types = assembly.GetTypes();
            foreach (var assemblyType in types)
            {
                // The first match in GetTypes order wins; if that type lacks the interface, an
                // exception follows instead of the search continuing.
                if (!Match(typeName, assemblyType)) { continue; }
                return CollectPlugin<T>(typeName, path, assemblyType);
            }
            error = string.Format("The type '{0}' was not found within library '{1}'.", typeName, path);
            throw new ArgumentException(error);
        }
        private static T CollectPlugin<T>(string typeName, string path, Type assemblyType)
        {
            // The interface is found by full name, and the instance comes from the type's public
            // parameterless constructor.
            var foundInterface = assemblyType.GetInterface(typeof(T).FullName);
            if (foundInterface == null)
            {
                throw new ArgumentException(string.Format("The type '{0}' in library '{1}' does not implement the required interface '{2}'.", typeName, path, typeof(T).FullName));
            }
            return (T)Activator.CreateInstance(assemblyType);
        }
        private static bool Match(string typeName, Type assemblyType)
        {
            return
                assemblyType.Name == typeName ||
                assemblyType.FullName == typeName;
        }
        private bool IsValidName(string filename, out string error)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                error = "Filename cannot be empty.";
                return false;
            }
            int length = filename.Length;
            for (int i = 0; i < length; i++)
            {
                if (!IsValidChar(filename[i]))
                {
                    error = "Filename has invalid characters.";
                    return false;
                }
            }
            error = "";
            return true;
        }
        private bool IsValidChar(char c)
        {
            if (c >= 'a' && c <= 'z') { return true; }
            if (c >= 'A' && c <= 'Z') { return true; }
            if (c >= '0' && c <= '9') { return true; }
            return c == '.';
        }
        private string GetAdjustedName(string filename)
        {
            // The check ignores case, so "Charts.DLL" is kept as is while "Charts" gets ".dll"
            // appended.
            if (filename.ToUpperInvariant().EndsWith(".DLL"))
            {
                return filename;
            }
            return filename + ".dll";
        }
    }
}
