/*
 * Resolves a module's external references into a CompiledSystem and collects the ids of the
 * objects the module depends on. To do this it loads the named packages and compiled objects from
 * the solution database. Process(IConnection) resets the dependency set and parses each external
 * identifier into a package name and an object name. A name already in the compiling dictionary is
 * taken from there without reading the database. Any other name goes through GetCompiledPackage,
 * which reuses a package already in the system or reads its id from the database. LoadObject then
 * reads the object's id and type and loads it as a table, module, form, image library or style.
 * Tables also pull in the tables their foreign keys point to.
 */
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;

using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Forms
{
    internal sealed class StubSystemBuilder
    {
        readonly IEnumerable<string> _externals;
        readonly CompiledSystem _system;
        readonly Module _module;
        /// <summary>
        /// Keys are package and module names joined by CommonConstants.DotSeparatorString, as built
        /// in SkipObject. Values are the object ids recorded as dependencies.
        /// </summary>
        readonly Dictionary<string, long> _compiling;
        /// <summary>
        /// Created anew on each Process call. It is a set, so an object reached twice is counted
        /// once.
        /// </summary>
        HashSet<long> _dependencies;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StubSystemBuilder(Module module, IEnumerable<string> externals, CompiledSystem system, Dictionary<string, long> compiling)
        {
            _module = module;
            _externals = externals;
            _system = system;
            _compiling = compiling;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Process(IConnection db)
        {
            _dependencies = new HashSet<long>();
            foreach (string identifier in _externals) Process(db, identifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Process(IConnection db, string identifier)
        {
            Descriptor globalDescriptor = new Descriptor();
            // An identifier that fails to parse is dropped without error. A missing package name
            // means the object belongs to the module's own package.
            if (Descriptor.TryParse(identifier, out globalDescriptor))
            {
                if (string.IsNullOrEmpty(globalDescriptor.PackageName))
                    globalDescriptor.PackageName = _module.PackageName;
                long objectId;
                // An object found in the compiling dictionary is only recorded as a dependency.
                // Nothing is read from the database for it.
                bool skip = SkipObject(globalDescriptor, out objectId);
                if (skip) AddDependency(objectId);
                else Process(db, globalDescriptor);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool SkipObject(Descriptor descriptor, out long objectId)
        {
            string packageKey = descriptor.PackageName + CommonConstants.DotSeparatorString + descriptor.ModuleName;
            return _compiling.TryGetValue(packageKey, out objectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Process(IConnection db, Descriptor globalDescriptor)
        {
            CompiledPackage package = GetCompiledPackage(db, globalDescriptor.PackageName);
            string objectName = globalDescriptor.ModuleName;
            // A null package skips the object. If the package already holds a table, module or
            // image library with that name, nothing is loaded and no dependency is recorded on
            // this path.
            if (package != null && !AlreadyLoaded(package, objectName))
                LoadObject(db, package, objectName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        CompiledPackage GetCompiledPackage(IConnection db, string packageName)
        {
            CompiledPackage package;
            // A package already present in the system is reused, so its row is not read again.
            if (!_system.Packages.TryGetValue(packageName, out package))
                package = LoadPackage(db, packageName);
            return package;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool AlreadyLoaded(CompiledPackage package, string objectName)
        {
            return package.ContainsTable(objectName) ||
                package.Modules.ContainsName(objectName) ||
                package.ImageLibs.ContainsName(objectName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        CompiledPackage LoadPackage(IConnection db, string packageName)
        {
            long packageTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
            long packageId;

            // Uses index 1 and at most one row. It keeps rows where column 2 equals the package
            // name and selects column 1 as the package id.
            using (ICursor cursor = db.CreateCursor(packageTable, indexId: 1, maxRows: 1))
            {
                cursor.Specs.AddField(1);
                cursor.Specs.AddEqualCondition(2, packageName);
                cursor.Open();

                // CursorNextRequired is given the PackageXNotFound text for the case where no row
                // matches.
                CommonTools.CursorNextRequired(cursor, Strings.PackageXNotFound.FormatString(packageName));
                cursor.Read(1, out packageId);

                CompiledPackage package = new CompiledPackage(packageId);
                // The package is added under both its id and its name, so later GetCompiledPackage
                // calls find it by name.
                _system.Packages.Add(packageId, packageName, package);

                return package;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadObject(IConnection db, CompiledPackage package, string objectName)
        {
            long objectTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            long objectId;
            int objectType;

            // Uses index 3 and at most one row. It keeps rows where column 3 is the package id and
            // column 5 is the object name, and selects columns 1 to 3.
            using (ICursor cursor = db.CreateCursor(objectTable, indexId: 3, maxRows: 1))
            {
                cursor.Specs.AddFieldRange(1, 3);
                cursor.Specs.AddEqualCondition(3, package.Id);
                cursor.Specs.AddEqualCondition(5, objectName);
                cursor.Open();

                // An object missing from the table is skipped and adds no dependency.
                if (!cursor.Next())
                    return;

                cursor.Read(1, out objectId);
                cursor.Read(2, out objectType);

                UserObjectType userObjectType = (UserObjectType)objectType;
                // Modules and forms share one loader. A type outside the listed cases is neither
                // loaded nor recorded.
                switch (userObjectType)
                {
                    // A table may already sit in the package under its id, for example after being
                    // reached earlier as a foreign-key target, so it goes through
                    // LoadTableIfNeeded.
                    case UserObjectType.Table:
                        LoadTableIfNeeded(db, package, objectId, objectName);
                        AddDependency(objectId);
                        break;

                    case UserObjectType.Module:
                    case UserObjectType.Form:
                        LoadModule(db, package, objectId, objectName);
                        AddDependency(objectId);
                        break;

                    case UserObjectType.ImageLib:
                        LoadImageLib(db, package, objectId, objectName);
                        AddDependency(objectId);
                        break;

                    case UserObjectType.Style:
                        LoadStyle(db, package, objectId, objectName);
                        AddDependency(objectId);
                        break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddDependency(long objectId)
        {
            _dependencies.Add(objectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<long> GetDependencies()
        {
            return _dependencies;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadTableIfNeeded(IConnection db, CompiledPackage package, long tableId, string tableName)
        {
            // The check is by id rather than by name, matching how foreign-key targets are
            // identified.
            if (!package.ContainsTable(tableId))
                LoadTable(db, package, tableId, tableName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadTable(IConnection db, CompiledPackage package, long tableId, string tableName)
        {
            // Reads the table definition, compiles it, and registers it by name in the package and
            // also in the system.
            TableInfo tableInfo = TableInfoReader.ReadTable(db, tableId);
            TableCompiler tableCompiler = new TableCompiler(tableInfo, tableId, tableName);
            CompiledTable table = tableCompiler.Compile();

            package.RegisterTable(tableName, tableId);
            _system.RegisterTable(table);

            // The table is registered before its foreign keys are followed. Each target goes
            // through the ContainsTable check in LoadTableIfNeeded, which is what ends the
            // recursion. Tables reached only this way are loaded but not added to the dependency
            // set.
            foreach (TableInfo.ForeignKey key in tableInfo.ForeignKeys.Values)
                LoadForeignKeyTable(db, key.TableToId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadForeignKeyTable(IConnection db, long tableToId)
        {
            // The target table may live in another package. Its package and name are therefore
            // looked up from the database by id, and that package is loaded if needed.
            Descriptor tableDescriptor = GetTableDescriptor(db, tableToId);
            CompiledPackage package = GetCompiledPackage(db, tableDescriptor.PackageName);
            LoadTableIfNeeded(db, package, tableToId, tableDescriptor.ModuleName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        Descriptor GetTableDescriptor(IConnection db, long modelTableId)
        {
            // The returned instance includes the package name and the module name
            string moduleName;
            string packageName;
            long moduleId;
            GetObjectNames.GetObjectData(db, modelTableId, out moduleName, out moduleId, out packageName);
            return new Descriptor { PackageName = packageName, ModuleName = moduleName };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadModule(IConnection db, CompiledPackage package,
            long moduleId, string moduleName)
        {
            // The module or form is added to package.Modules under its id and name.
            // Process(IConnection, Descriptor) only reaches this after AlreadyLoaded has found no
            // entry with that name.
            CompiledModule module = ReadCompiledModule(db, moduleId);
            package.Modules.Add(moduleId, moduleName, module);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadImageLib(IConnection db, CompiledPackage package, long imageLibId, string imageLibName)
        {
            CompiledImageLib imageLib = ReadCompiledImageLib(db, imageLibId);
            package.ImageLibs.Add(imageLibId, imageLibName, imageLib);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadStyle(IConnection db, CompiledPackage package, long styleId, string styleName)
        {
            CompiledStyle style = ReadCompiledStyle(db, styleId);
            package.Styles.Add(styleId, styleName, style);
        }

        /// <summary>
        /// All three readers follow the same steps: fetch the stored bytes for the id through
        /// ReadBytes, then deserialize them with a BytecodeReader of the target type. This one is
        /// public and static, so it can be used without a builder instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CompiledModule ReadCompiledModule(IConnection db, long moduleId)
        {
            byte[] bytes = ReadBytes(db, moduleId);
            BytecodeReader<CompiledModule> reader = new BytecodeReader<CompiledModule>();
            CompiledModule module = reader.ReadFromBinary(bytes);
            return module;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CompiledImageLib ReadCompiledImageLib(IConnection db, long imageLibId)
        {
            byte[] bytes = ReadBytes(db, imageLibId);
            BytecodeReader<CompiledImageLib> reader = new BytecodeReader<CompiledImageLib>();
            CompiledImageLib imageLib = reader.ReadFromBinary(bytes);
            return imageLib;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CompiledStyle ReadCompiledStyle(IConnection db, long styleId)
        {
            byte[] bytes = ReadBytes(db, styleId);
            BytecodeReader<CompiledStyle> reader = new BytecodeReader<CompiledStyle>();
            CompiledStyle style = reader.ReadFromBinary(bytes);
            return style;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static byte[] ReadBytes(IConnection db, long compileId)
        {
            // Opens the compiled system table and searches for the given object by its Id.
            // When found, obtains its field as an array of bytes

            long compiledSysTable = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Compiled);
            byte[] bytes;

            // Uses index 0 and at most one row. It keeps rows where column 1 equals the compile id
            // and selects column 3.
            using (ICursor cursor = db.CreateCursor(compiledSysTable, indexId: 0, maxRows: 1))
            {
                cursor.Specs.AddField(3);
                cursor.Specs.AddEqualCondition(1, compileId);
                cursor.Open();

                // The CompiledModuleXNotFound text is passed for the no-row case, including when
                // an image library or a style is being read.
                CommonTools.CursorNextRequired(cursor, Strings.CompiledModuleXNotFound.FormatString(compileId));

                cursor.Read(1, out bytes);
                return bytes;
            }
        }
    }
}
