/*
 * Keeps the in-memory databases in a dictionary keyed by name, the single registry that create,
 * lookup, drop and rename all read and write. Names are matched with the default string equality,
 * which is case-sensitive and ordinal. Renaming keeps the same DataStorage instance and re-files
 * it under the new key, after first updating its Specs.Name so the stored name and the key agree.
 */
using Velvizo.Database.Structure;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.MemoryDB.Storage
{
    /// <summary>
    /// Represents the data server to control databases
    /// </summary>
    internal sealed class DataServer
    {
        #region members

        private readonly Dictionary<string, DataStorage> _databases;

        #endregion

        #region construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataServer()
        {
            _databases = new Dictionary<string, DataStorage>();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns true if a database exists with the given name; otherwise false
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasDatabase(string name)
        {
            return _databases.ContainsKey(name);
        }

        /// <summary>
        /// Removes a database from the server
        /// </summary>
        /// <param name="name"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropDatabase(string name)
        {
            if (!_databases.ContainsKey(name))
            {
                var message = string.Format("The database '{0}' doesn't exist in the memory managed storage.", name);
                throw new MemoryDbException(message);
            }

            _databases.Remove(name);
        }

        /// <summary>
        /// Creates a new in memory data storage
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataStorage CreateDatabase(string name)
        {
            // A name that passes validation but already exists makes Dictionary.Add throw
            // ArgumentException rather than MemoryDbException.
            if (!Identifiers.Validate(name, out string message))
            {
                throw new MemoryDbException(message);
            }

            var result = new DataStorage(name);
            _databases.Add(name, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetDatabase(string name, out DataStorage storage)
        {
            return _databases.TryGetValue(name, out storage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameDatabase(string name, string newName)
        {
            // Returns before any lookup, so renaming a name to itself succeeds even when no such
            // database exists.
            if (name == newName)
            {
                return;
            }

            // All three checks run before any change, so a failed rename leaves both the
            // dictionary and the storage's name untouched.
            if (!_databases.TryGetValue(name, out DataStorage storage))
            {
                throw new MemoryDbException("The operation resulted in an invalid name.");
            }

            if (_databases.ContainsKey(newName))
            {
                throw new MemoryDbException("There is already a database with the proposed name.");
            }

            if (!Identifiers.Validate(newName, out string message))
            {
                throw new MemoryDbException(message);
            }

            storage.Specs.Name = newName;

            // Remove then Add re-keys the entry; Add cannot collide here because newName was
            // checked absent above.
            _databases.Remove(name);
            _databases.Add(newName, storage);
        }

        #endregion
    }
}
