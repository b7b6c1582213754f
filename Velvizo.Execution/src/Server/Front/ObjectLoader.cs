using DatabaseInterfacesCode = Velvizo.Database.Interfaces;
using ExecutionCode = Velvizo.Execution.Compiling.Deployment.Blocks;

namespace Velvizo.Execution.Server.Front
{
    /// <summary>
    /// This class allows retrieving the objects used during execution,
    /// loading them from the provided database only when running in debug mode.
    /// </summary>
    internal sealed class ObjectLoader
    {
        private readonly ExecutionCode.CompiledSystem _system;
        private readonly DatabaseInterfacesCode.IConnection _db;
        private readonly bool _debug;

        public ObjectLoader(ExecutionCode.CompiledSystem system, DatabaseInterfacesCode.IConnection db, bool debug)
        {
            _system = system;
            _db = db;
            _debug = debug;
        }

        /// <summary>
        /// Returns the package with the provided name or raises an exception.
        /// </summary>
        public long GetPackage(string packageName)
        {
            ExecutionCode.CompiledPackage package;
            if (_system.Packages.TryGetValue(packageName, out package))
            {
                return package.Id;
            }
            // Packages are never loaded from the database here, even in debug mode; an unknown
            // name always throws.
            throw new Running.NoLineException(string.Format(Tooltips.GetText(6108), packageName));
        }

        /// <summary>
        /// Returns the module with the provided name or raises an exception.
        /// </summary>
        /// <returns>The module.</returns>
        public ExecutionCode.CompiledModule GetModule(long packageId, string moduleName)
        {
            ExecutionCode.CompiledModule module;

            if (TryGetModule(packageId, moduleName, out module))
            {
                return module;
            }
            // Only the module name is formatted into the message, not the package id.
            throw new Running.NoLineException(string.Format(Tooltips.GetText(6160), moduleName));
        }

        /// <summary>
        /// Returns the module with the provided id or raises an exception.
        /// </summary>
        /// <returns>The module.</returns>
        public ExecutionCode.CompiledModule GetModule(long packageId, long moduleId)
        {
            ExecutionCode.CompiledModule module;

            if (TryGetModule(packageId, moduleId, out module))
            {
                return module;
            }
            throw new Running.NoLineException(string.Format(Tooltips.GetText(6210), moduleId));
        }

        /// <summary>
        /// Tries to get a module with the provided id within the
        /// provided package. Returns true if such module is found.
        /// </summary>
        public bool TryGetModule(long packageId, long moduleId, out ExecutionCode.CompiledModule module)
        {
            module = null;

            ExecutionCode.CompiledPackage package;
            // Both lookups are needed: an unknown package id returns false without touching the
            // database, even in debug mode.
            return _system.Packages.TryGetValueFromId(packageId, out package) && this.FindModule(moduleId, package, out module);
        }

        /// <summary>
        /// Tries to get a module with the provided name within the
        /// provided package. Returns true if such module is found.
        /// </summary>
        public bool TryGetModule(long packageId, string moduleName, out ExecutionCode.CompiledModule module)
        {
            module = null;

            ExecutionCode.CompiledPackage package;
            // The name lookup receives packageId explicitly, so any debug load uses the id the
            // caller asked for.
            return _system.Packages.TryGetValueFromId(packageId, out package) && this.FindModule(packageId, moduleName, package, out module);
        }

        /// <summary>
        /// Tries to get a module with the provided name within the
        /// provided package. Returns true if such module is found.
        /// </summary>
        public bool TryGetModule(string packageName, string moduleName, out ExecutionCode.CompiledModule module)
        {
            module = null;

            ExecutionCode.CompiledPackage package;
            return _system.Packages.TryGetValue(packageName, out package) && this.FindModule(moduleName, package, out module);
        }

        /// <summary>
        /// Finds a module in the package, loading it in debug mode.
        /// </summary>
        private bool FindModule(long moduleId, ExecutionCode.CompiledPackage package, out ExecutionCode.CompiledModule module)
        {
            // The in-memory lookup always runs first, so the database is only consulted in debug
            // mode and only when the module is not already in the compiled system.
            return package.Modules.TryGetValueFromId(moduleId, out module) || (_debug && this.TryLoadModule(package.Id, moduleId, out module));
        }

        /// <summary>
        /// Finds a module in the package, loading it in debug mode.
        /// </summary>
        private bool FindModule(long packageId, string moduleName, ExecutionCode.CompiledPackage package, out ExecutionCode.CompiledModule module)
        {
            // Falls back to loading by name only in debug mode; outside debug mode a missing name
            // simply yields false.
            return package.Modules.TryGetValue(moduleName, out module) || (_debug && this.LoadModule(packageId, moduleName, out module));
        }

        /// <summary>
        /// Finds a module in the package, loading it in debug mode.
        /// </summary>
        private bool FindModule(string moduleName, ExecutionCode.CompiledPackage package, out ExecutionCode.CompiledModule module)
        {
            // Same as the id-based lookup, but the package id for loading comes from the package
            // found by name.
            return package.Modules.TryGetValue(moduleName, out module) || (_debug && this.LoadModule(package.Id, moduleName, out module));
        }

        /// <summary>
        /// Loads a module with the provided name and package id.
        /// </summary>
        private bool LoadModule(long packageId, string moduleName, out ExecutionCode.CompiledModule module)
        {
            long moduleId = 0;
            // moduleId starts at 0 and is filled in by FindCompiled only when a compiled entry for
            // this package and name exists; on false it is ignored.
            if (_db.FindCompiled(packageId, moduleName, out moduleId))
            {
                // The id found in the database is treated as the compile id that the package's
                // module table is keyed by after loading.
                return this.TryLoadModule(packageId, moduleId, out module);
            }
            // The out parameter must be assigned on every path, so it is cleared when no compiled
            // entry is found.
            module = null;
            return false;
        }

        /// <summary>
        /// Attempts to load the module with the provided id into the provided package.
        /// </summary>
        private bool TryLoadModule(long packageId, long compileId, out ExecutionCode.CompiledModule module)
        {
            module = null;
            // Loading puts the object into the shared compiled system rather than returning it, so
            // the module has to be looked up again afterwards.
            this.LoadCompiledModule(compileId);

            ExecutionCode.CompiledPackage package;
            // The package is fetched again from the system instead of reusing a caller's
            // reference, so the lookup sees the state after loading. False if either the package
            // or the module is still absent.
            return _system.Packages.TryGetValueFromId(packageId, out package) && package.Modules.TryGetValueFromId(compileId, out module);
        }

        /// <summary>
        /// Loads a compiled module.
        /// </summary>
        private void LoadCompiledModule(long moduleId)
        {
            CompiledObjectsLoader.LoadCompiledObject(_db, moduleId, _system);
        }
    }
}
