/*
 * Keeps compiled binary specs in memory under two keys: by compiled id in _binaries, and by
 * package id plus compiled name in _index, so a binary can be found either way. CopyCompiled and
 * DropCompiled are the only writers, and each updates both maps together so they stay in step. A
 * lookup by name returns only the compiled id, which then reads the full specs from the primary
 * map.
 */
namespace Velvizo.MemoryDB.Storage
{
    using Velvizo.Database.Structure;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal sealed class BinaryStorage
    {
        /// <summary>
        /// Primary store keyed by CompiledId, and the source of what exists; ReadCompiled,
        /// TryGetCompiled and ReadAllCompiled read only this map.
        /// </summary>
        private readonly Dictionary<long, BinarySpecs> _binaries;
        /// <summary>
        /// Secondary lookup from package id to compiled name to specs. A package's inner map stays
        /// here once created, even after its last name is removed.
        /// </summary>
        private readonly Dictionary<long, Dictionary<string, BinarySpecs>> _index;

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BinaryStorage()
        {
            _binaries = new Dictionary<long, BinarySpecs>();
            _index = new Dictionary<long, Dictionary<string, BinarySpecs>>();
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindCompiled(long packageId, string name, out long objectId)
        {
            // look in binary storage for compiled binary object
            if (_index.TryGetValue(packageId, out Dictionary<string, BinarySpecs> nameMap) && nameMap.TryGetValue(name, out BinarySpecs specs))
            {
                objectId = specs.CompiledId;
                return true;
            }
            // A miss at either level, the package or the name, returns false with objectId set to
            // 0.
            objectId = 0;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IReadOnlyList<BinarySpecs> ReadAllCompiled()
        {
            // Copies the values into a new list, so later adds or drops do not change the list a
            // caller already holds.
            return new List<BinarySpecs>(_binaries.Values);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BinarySpecs ReadCompiled(long compileId)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown id; TryGetCompiled
            // is the form that returns false instead.
            return _binaries[compileId];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyCompiled(BinarySpecs binaries)
        {
            long compileId = binaries.CompiledId;
            // Dropping first turns the call into a replace: any entry with the same id, and its
            // index entry under its old package and name, is removed before the new one is added.
            DropCompiled(compileId);
            // Indexing runs before the primary add, so a name already used in the package by
            // another id makes Dictionary.Add throw before _binaries gets the new entry.
            AddToIndex(binaries);
            _binaries.Add(compileId, binaries);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropCompiled(long binaryId)
        {
            // Unknown ids are ignored; the index entry is found through the stored specs' package
            // and name, not through the caller's values.
            if (_binaries.TryGetValue(binaryId, out BinarySpecs specs))
            {
                RemoveFromIndex(specs.PackageId, specs.CompiledName);
                _binaries.Remove(binaryId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveFromIndex(long packageId, string name)
        {
            if (_index.TryGetValue(packageId, out Dictionary<string, BinarySpecs> nameMap))
            {
                nameMap.Remove(name);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddToIndex(BinarySpecs specs)
        {
            if (!_index.TryGetValue(specs.PackageId, out Dictionary<string, BinarySpecs> nameMap))
            {
                nameMap = new Dictionary<string, BinarySpecs>();
                _index.Add(specs.PackageId, nameMap);
            }
            nameMap.Add(specs.CompiledName, specs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetCompiled(long compileId, out BinarySpecs specs)
        {
            return _binaries.TryGetValue(compileId, out specs);
        }

        #endregion
    }
}
