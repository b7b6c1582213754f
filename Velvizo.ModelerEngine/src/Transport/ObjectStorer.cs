/*
 * Persists objects as text files named after a key, in a fixed folder under the user's local
 * application data, using ObjectSerializer for the text form. Save serializes the object, creates
 * the folder if needed, then writes the file. Load and Clear never create the folder, so Load
 * returns default(T) and Clear does nothing when no file exists.
 */
using System;
using System.IO;
using Velvizo.Execution.Persistence;

namespace Velvizo.ModelerEngine.Transport
{
    public static class ObjectStorer
    {
        public static void Save<T>(string key, T instance)
        {
            var s = ObjectSerializer.Serialize(instance);
            var path = GetStoragePath(key, true);
            // Writing replaces any earlier file for the same key, so the last Save wins.
            File.WriteAllText(path, s);
        }

        public static void Clear(string key)
        {
            var path = GetStoragePath(key, false);
            if (File.Exists(path))
                File.Delete(path);
        }

        public static T Load<T>(string key)
        {
            var path = GetStoragePath(key, false);
            // For reference types such as SetupInfo, a missing file yields null, so callers must
            // check.
            return File.Exists(path)
                ? ObjectSerializer.Deserialize<T>(File.ReadAllText(path))
                : default(T);
        }

        private static string GetStoragePath(string key, bool create)
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            const string company = "Velvizo";
            const string application = "ModelerEngine_V4.5";
            var folder = Path.Combine(root, company, application);
            CreatePathIfNeeded(folder, create);
            // The key becomes the file name plus ".txt", so "Settings" maps to Settings.txt in
            // that folder.
            return Path.Combine(folder, key + ".txt");
        }

        private static void CreatePathIfNeeded(string folder, bool create)
        {
            if (create && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }
    }
}
