/*
 * Rebuilds an in-memory CompiledSystem from compiled objects stored behind a database connection.
 * LoadAll first registers every package, then reads each stored binary record and dispatches it by
 * compile type to a per-type loader. Each loader deserializes the record's bytecode with a
 * BytecodeReader of the matching type. It then files the result under the owning package, found by
 * the record's package id, so packages must be loaded before any object that refers to them. The
 * static overloads let a single record be loaded into an existing system through the same
 * dispatch.
 */
namespace Velvizo.Execution.Server.Front
{
    using Velvizo.Execution.Compiling.Deployment.Blocks;
    using Velvizo.Execution.Compiling.Deployment.Common;
    using Velvizo.Execution.Compiling.Deployment.Database;
    using Velvizo.Execution.Persistence;
    using Velvizo.Database.Interfaces;
    using Velvizo.Database.Structure;
    using System.Runtime.CompilerServices;

    public sealed class CompiledObjectsLoader
    {
        private readonly CompiledSystem _system;

        public CompiledSystem System
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _system; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompiledObjectsLoader(CompiledSystem system)
        {
            _system = system;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadAll(IConnection db)
        {
            // Packages go first because every per-type loader resolves its target through
            // Packages.GetFromId(specs.PackageId).
            LoadPackages(db);
            foreach (BinarySpecs specs in db.ReadAllCompiled())
            {
                LoadCompiledObject(specs, System);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void LoadPackages(IConnection db)
        {
            foreach(var package in db.PackageNames)
            {
                // Each package is registered under the key/value pair the connection reports, the
                // same two-key shape used when objects are added to a package below.
                CompiledPackage compiledPackage = new CompiledPackage(package.Key);
                System.Packages.Add(package.Key, package.Value, compiledPackage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadCompiledObject(BinarySpecs specs, CompiledSystem system)
        {
            // A compile type not covered by a case matches nothing, so such a record loads nothing
            // and raises no error.
            switch ((UserObjectType)specs.CompileType)
            {
                case UserObjectType.Module:
                    LoadModule(specs, system);
                    break;
                case UserObjectType.Table:
                    LoadTable(specs, system);
                    break;
                case UserObjectType.Form:
                    LoadForm(specs, system);
                    break;
                case UserObjectType.ImageLib:
                    LoadImageLib(specs, system);
                    break;
                case UserObjectType.Style:
                    LoadStyle(specs, system);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadCompiledObject(IConnection envDb, long compiledId, CompiledSystem system)
        {
            // Fetches one record by its compiled id and runs it through the same type dispatch
            // that LoadAll uses.
            LoadCompiledObject(envDb.ReadCompiled(compiledId), system);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadModule(BinarySpecs specs, CompiledSystem system)
        {
            GetCompiledModule(specs, system);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadForm(BinarySpecs specs, CompiledSystem system)
        {
            // Forms are read as CompiledModule and land in the package's Modules collection
            // alongside ordinary modules.
            GetCompiledModule(specs, system);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadImageLib(BinarySpecs specs, CompiledSystem system)
        {
            BytecodeReader<CompiledImageLib> reader = new BytecodeReader<CompiledImageLib>();
            CompiledImageLib loadFromBinary = reader.ReadFromBinary(specs.Bytecode);
            system.Packages.GetFromId(specs.PackageId).ImageLibs.Add(specs.CompiledId, specs.CompiledName, loadFromBinary);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadStyle(BinarySpecs specs, CompiledSystem system)
        {
            BytecodeReader<CompiledStyle> reader = new BytecodeReader<CompiledStyle>();
            CompiledStyle loadFromBinary = reader.ReadFromBinary(specs.Bytecode);
            system.Packages.GetFromId(specs.PackageId).Styles.Add(specs.CompiledId, specs.CompiledName, loadFromBinary);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CompiledModule GetCompiledModule(BinarySpecs specs, CompiledSystem system)
        {
            BytecodeReader<CompiledModule> reader = new BytecodeReader<CompiledModule>();
            CompiledModule loadFromBinary = reader.ReadFromBinary(specs.Bytecode);
            // The entry is keyed by both the compiled id and the compiled name.
            system.Packages.GetFromId(specs.PackageId).Modules.Add(specs.CompiledId, specs.CompiledName, loadFromBinary);
            return loadFromBinary;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadTable(BinarySpecs specs, CompiledSystem system)
        {
            BytecodeReader<CompiledTable> reader = new BytecodeReader<CompiledTable>();
            CompiledTable loadFromBinary = reader.ReadFromBinary(specs.Bytecode);
            // Tables are split: the package records only the table's name-to-id mapping, while the
            // deserialized table itself is registered at system level.
            system.Packages.GetFromId(specs.PackageId).RegisterTable(specs.CompiledName, specs.CompiledId);
            system.RegisterTable(loadFromBinary);
        }
    }
}
