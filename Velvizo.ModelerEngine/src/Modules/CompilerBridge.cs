/*
 * Compiles a queued set of solution objects and stores the output as compile records within one
 * transaction. Ids are queued through AddObject, optionally with an in-memory buffer that replaces
 * the stored source. Compile then compiles and saves domains, tables, styles and image libraries
 * at once, while modules and forms are only parsed into _parsed. After every object has been read,
 * all parse results are registered in one shared stub system, a single ModuleCompiler runs over
 * the error-free modules, and each parsed module is saved with its dependencies.
 * GetCompileMessages runs the same parse and compile path without writing records.
 */
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Styles;
using Velvizo.ModelerEngine.Tables;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.SyntaxTree.Blocks;
using System;
using System.Collections.Generic;
using System.Text;

namespace Velvizo.ModelerEngine.Modules
{
    /// <summary>
    /// Orquesta la compilación del sistema
    /// </summary>
    internal sealed class CompilerBridge
    {
        /// <summary>
        /// Ids queued for the next run; the set keeps each id once, so adding the same id twice
        /// compiles it once.
        /// </summary>
        private readonly HashSet<long> _compileList;
        private readonly DateTime _timeStamp;
        /// <summary>
        /// One Language instance is handed to every Parser this bridge creates.
        /// </summary>
        private readonly Language _lang;
        /// <summary>
        /// Shared target that every StubSystemBuilder fills and the ModuleCompiler reads, so all
        /// modules of one run see each other's stubs.
        /// </summary>
        private readonly CompiledSystem _stubSystem;
        /// <summary>
        /// Parse results keyed by object id; filled by ParseModule and ParseForm, and read by stub
        /// building, compiling and the public accessors.
        /// </summary>
        private readonly Dictionary<long, ParseResult> _parsed;
        /// <summary>
        /// Buffers supplied in memory; when an id is found here, its source is used instead of
        /// loading it from the database.
        /// </summary>
        private readonly Dictionary<long, ModuleCompileBuffer> _unsaved;
        /// <summary>
        /// Progress counters: _totalSteps is the queue size, and _currentStep grows by one per
        /// finished object.
        /// </summary>
        private int _currentStep;
        private int _totalSteps;

        public event EventHandler<ImpactStepEventArgs> CompileProgress;

        /// <summary>
        /// Stores the timestamp that is stamped on every compile record and image ETag this
        /// instance writes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CompilerBridge(DateTime timeStamp)
        {
            _compileList = new HashSet<long>();
            _lang = new Language();
            _stubSystem = new CompiledSystem();
            _parsed = new Dictionary<long, ParseResult>();
            _unsaved = new Dictionary<long, ModuleCompileBuffer>();
            _timeStamp = timeStamp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddObject(long objectId)
        {
            if (!_compileList.Contains(objectId))
                _compileList.Add(objectId);
        }

        /// <summary>
        /// Registers the buffer before queuing its id. Dictionary.Add throws ArgumentException if a
        /// buffer with the same Id was already added.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddObject(ModuleCompileBuffer module)
        {
            _unsaved.Add(module.Id, module);
            AddObject(module.Id);
        }

        /// <summary>
        /// Order matters: every queued object must be parsed before BuildStubSystem, because the
        /// identifier map and stub system have to cover all modules of the run before
        /// CompileModules can resolve references between them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Compile(ITransaction tx)
        {
            InitializeProgress(_compileList.Count);
            
            foreach(long objectId in _compileList)
            {
                // Modules and forms clear this flag because their progress step is reported later,
                // in CompileModules, after they are actually compiled.
                bool callBack = true;

                ObjectRecord record = ObjectRecord.LoadFromSolution(tx.Parent, objectId);
                // A record whose type matches no case saves nothing but still counts as one
                // progress step.
                switch(record.ObjectType)
                {
                    case UserObjectType.Domain:
                        CompileEmpty(tx, record);
                        break;
                    case UserObjectType.Table:
                        CompileTable(tx, record);
                        break;
                    case UserObjectType.Module:
                        ParseModule(tx.Parent, record);
                        callBack = false;
                        break;
                    case UserObjectType.Style:
                        CompileStyle(tx, record.Id);
                        break;
                    case UserObjectType.Form:
                        ParseForm(tx.Parent, record);
                        callBack = false;
                        break;
                    case UserObjectType.ImageLib:
                        CompileImageLib(tx, record.Id);
                        break;
                }
                // Example: with one table and two modules queued, the table reports 1/3 here, and
                // the modules report 2/3 and 3/3 from CompileModules.
                if(callBack)
                    ProgressStep();
            }
            BuildStubSystem(tx.Parent);
            CompileModules(tx);
        }

        /// <summary>
        /// Resets the counters at the start of Compile; the total is the number of queued ids.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeProgress(int steps)
        {
            _currentStep = 0;
            _totalSteps = steps;
        }

        /// <summary>
        /// Math.Max keeps the reported total from falling below the current step. For example, with
        /// a total of 2, a third call reports 3/3 rather than 3/2.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProgressStep()
        {
            _currentStep++;
            int l_total = Math.Max(_currentStep, _totalSteps);
            CompileProgress?.Invoke(this, new ImpactStepEventArgs(_currentStep, l_total));
        }

        /// <summary>
        /// Parses the queued modules and forms, builds stubs and runs the compiler, but saves no
        /// compile records. What it leaves behind is the parse results kept in _parsed, which
        /// callers read through ParseResults or GetParsedModule.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetCompileMessages(IConnection db)
        {
            ParseObjects(db);
            BuildStubSystem(db);
            var compiler = new ModuleCompiler(_stubSystem);
            AddParsedModulesToCompiler(compiler);
            compiler.Run();
        }

        /// <summary>
        /// Reports progress straight from a local counter instead of _currentStep. Ids that are
        /// neither modules nor forms are loaded and counted but not parsed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseObjects(IConnection db)
        {
            var step = 0;
            foreach(var id in _compileList)
            {
                var record = ObjectRecord.LoadFromSolution(db, id);
                ParseObject(db, record);
                CompileProgress?.Invoke(this, new ImpactStepEventArgs(++step, _compileList.Count));
            }
        }

        /// <summary>
        /// Only modules with an empty parse error list reach the compiler. Modules with errors
        /// still received stubs in BuildStubSystem.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddParsedModulesToCompiler(ModuleCompiler compiler)
        {
            foreach(var result in _parsed.Values)
                if(result.Module.Errors.List.Count == 0)
                    compiler.AddModule(result.Module);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseObject(IConnection db, ObjectRecord record)
        {
            if(record.ObjectType == UserObjectType.Module)
                ParseModule(db, record);
            else if(record.ObjectType == UserObjectType.Form)
                ParseForm(db, record);
        }

        /// <summary>
        /// Used for domains, which need no binary: it only writes a compile record carrying the id
        /// and timestamp.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileEmpty(ITransaction tx, ObjectRecord record)
        {
            var target = new CompileRecord(record.Id, _timeStamp);
            target.SaveUpdate(tx);
        }

        /// <summary>
        /// Reads the table definition, compiles it and stores the serialized bytecode as the
        /// record's binary.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileTable(ITransaction tx, ObjectRecord record)
        {
            var reader = TableInfoReader.ReadTable(tx.Parent, record.Id);
            var compiler = new TableCompiler(reader, record.Id, record.Name);
            var compiled = compiler.Compile();
            var writer = new BytecodeWriter<CompiledTable>(compiled);
            var target = new CompileRecord(record.Id, _timeStamp)
            {
                Binary = writer.WriteToBinary()
            };
            target.SaveUpdate(tx);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileStyle(ITransaction tx, long styleId)
        {
            var reader = new StyleReader();
            var source = reader.ReadFromSolution(tx.Parent, styleId);
            var compiler = new StyleCompiler(source);
            var compiled = compiler.Compile(_timeStamp);
            var writer = new BytecodeWriter<CompiledStyle>(compiled);
            var target = new CompileRecord(styleId, _timeStamp)
            {
                Binary = writer.WriteToBinary()
            };
            target.SaveUpdate(tx);
        }

        /// <summary>
        /// Packs every image of the library into one binary. Each image gets an ETag from the run
        /// timestamp's ticks as 16 uppercase hex digits, so ticks of 255 give 00000000000000FF, and
        /// all images of one run share the same tag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileImageLib(ITransaction tx, long imageLibId)
        {
            ImageLibTree imageLibTree = ImageLibTree.LoadImageWithBinaries(tx.Parent, imageLibId);
            var compiled = new CompiledImageLib();
            foreach(ImageItemRecord item in imageLibTree.Images.Values)
            {
                var image = new CompiledImage
                {
                    ImageType = item.Type,
                    ImageData = item.Data,
                    ETag = _timeStamp.Ticks.ToString("X16")
                };
                compiled.AddImage(item.Name, image);
            }
            var target = new CompileRecord(imageLibId, _timeStamp)
            {
                Binary = compiled.ToBinary()
            };
            target.SaveUpdate(tx);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseModule(IConnection db, ObjectRecord record)
        {
            var buffer = GetModuleBuffer(db, record);
            ParseModule(buffer);
        }

        /// <summary>
        /// Parses the buffer's code into a Module and keeps it with the parser's externals. Since
        /// Dictionary.Add rejects a repeated key, each id can be parsed only once per instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseModule(ModuleCompileBuffer buffer)
        {
            var parser = new Parser(buffer.PackageId, buffer.PackageName, buffer.Id, buffer.Name, _lang);
            parser.ParseModule(buffer.Code, out Module module);
            _parsed.Add(buffer.Id, new ParseResult
            {
                Module = module,
                Externals = parser.GetExternals()
            });
        }

        /// <summary>
        /// An in-memory buffer wins over the stored source, so unsaved edits are compiled instead
        /// of the database copy.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ModuleCompileBuffer GetModuleBuffer(IConnection db, ObjectRecord record)
        {
            if(_unsaved.TryGetValue(record.Id, out var buffer))
                return buffer;

            return BuildModuleBuffer(db, record);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ModuleCompileBuffer BuildModuleBuffer(IConnection db, ObjectRecord record)
        {
            var loader = new ModuleBufferLoader(record, db);
            return loader.Load();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseForm(IConnection db, ObjectRecord record)
        {
            var _buffer = GetFormBuffer(db, record);
            ParseForm(db, _buffer);
        }

        /// <summary>
        /// The form section is seeded with the buffer's main flag, body HTML, title, favicon and
        /// style references before parsing, and the parser receives that section together with the
        /// code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseForm(IConnection db, FormCompileBuffer buffer)
        {
            var _parser = new Parser(buffer.PackageId, buffer.PackageName, buffer.Id, buffer.Name, _lang);
            CompiledFormSection compiled = new CompiledFormSection
            {
                MainForm = buffer.Main,
                StaticHtml = buffer.BodyOuterHtml,
                Title = buffer.Title,
                Favicon = buffer.Favicon
            };
            AddStyleReferences(db, buffer, compiled);
            _parser.ParseForm(buffer.Code, compiled, out Module module);
            _parsed.Add(buffer.Id, new ParseResult
            {
                Module = module,
                Externals = _parser.GetExternals()
            });
        }

        /// <summary>
        /// An in-memory buffer registered for a form id must be a FormCompileBuffer; otherwise the
        /// cast throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FormCompileBuffer GetFormBuffer(IConnection db, ObjectRecord record)
        {
            if(_unsaved.TryGetValue(record.Id, out ModuleCompileBuffer buffer))
                return (FormCompileBuffer)buffer;

            return BuildFormBuffer(db, record);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FormCompileBuffer BuildFormBuffer(IConnection db, ObjectRecord record)
        {
            var loader = new FormBufferLoader(db, record);
            return loader.Load();
        }

        /// <summary>
        /// Loads each referenced style's record to get its name and package. LocalPackage is true
        /// only when the style's package id equals the form's package id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddStyleReferences(IConnection db, FormCompileBuffer buffer, CompiledFormSection section)
        {
            foreach(var styleId in buffer.Styles)
            {
                var styleRecord = ObjectRecord.LoadFromSolution(db, styleId);
                section.Styles.Add(new CompiledStyleReference
                {
                    LocalPackage = styleRecord.PackageId == buffer.PackageId,
                    PackageName =styleRecord.PackageName,
                    StyleId = styleId,
                    StyleName = styleRecord.Name
                });
            }
        }

        /// <summary>
        /// Runs one builder per parse result, including results with parse errors, all writing into
        /// the shared _stubSystem. Each result's Dependencies is set here, and CompileModule needs
        /// it to be set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildStubSystem(IConnection db)
        {
            var identifiers = CompilingIdentifiers();
            foreach (ParseResult result in _parsed.Values)
            {
                var builder = new StubSystemBuilder(result.Module, result.Externals, _stubSystem, identifiers);
                builder.Process(db);
                result.Dependencies = builder.GetDependencies();
            }
        }

        /// <summary>
        /// Maps the qualified name PackageName.Name to the object id, e.g. module Orders in package
        /// Sales with id 42 gives Sales.Orders mapped to 42. Two parsed modules with the same
        /// qualified name make Dictionary.Add throw.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Dictionary<string, long> CompilingIdentifiers()
        {
            var result = new Dictionary<string, long>();
            foreach(var kvp in _parsed)
            {
                var module = kvp.Value.Module;
                result.Add($"{module.PackageName}.{module.Name}", kvp.Key);
            }
            return result;
        }

        /// <summary>
        /// The compiler runs once over all error-free modules before anything is saved. Each parsed
        /// result is then saved and reported as one step, which completes the progress for the
        /// modules and forms skipped in Compile.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileModules(ITransaction tx)
        {
            var compiler = new ModuleCompiler(_stubSystem);
            foreach (ParseResult result in _parsed.Values)
                if(result.Module.Errors.List.Count == 0)
                    compiler.AddModule(result.Module);
            compiler.Run();
            foreach (ParseResult result in _parsed.Values)
            {
                CompileModule(tx, result);
                ProgressStep();
            }
        }

        /// <summary>
        /// The compiled output is saved only when the module has no errors and the stub system
        /// holds an entry under its package and name. In every other case a record marking the
        /// module as failed is saved.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileModule(ITransaction tx, ParseResult result)
        {
            var module = result.Module;

            if(module.Errors.List.Count == 0 &&
                _stubSystem.Packages.TryGetValue(module.PackageName, out var package) &&
                package.Modules.TryGetValue(module.Name, out var compiled))
            {
                // Copying into a new set lets style ids be added without changing
                // result.Dependencies, and repeated ids collapse to one.
                var dependencies = new HashSet<long>(result.Dependencies);
                CompileLayoutSection(compiled, dependencies);
                SaveCompiledModuleRecord(tx, module, compiled);
                SaveDependencies(tx, module.Id, dependencies);
            }
            else CompileRecord.SaveCompiledWithErrors(tx, module);
        }

        /// <summary>
        /// Runs only for modules whose compiled result has a form section: it renders the static
        /// HTML and adds the form's style ids to the dependencies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileLayoutSection(CompiledModule compiled, HashSet<long> dependencies)
        {
            if(!(compiled.Form is null))
            {
                CompileStaticHTML(compiled);
                CollectStyleDependencies(compiled.Form, dependencies);
            }
        }

        /// <summary>
        /// Main records whether the compiled module reports itself as a main entry, as decided by
        /// CompiledModule.IsMain.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveCompiledModuleRecord(ITransaction tx, Module module, CompiledModule compiled)
        {
            var writer = new BytecodeWriter<CompiledModule>(compiled);
            var target = new CompileRecord(module.Id, _timeStamp)
            {
                Binary = writer.WriteToBinary(),
                HasErrors = module.Errors.List.Count > 0,
                Main = compiled.IsMain()
            };
            target.SaveUpdate(tx);
        }

        /// <summary>
        /// Replaces the form section's StaticHtml with the output of compiling its DocumentTemplate
        /// into a fresh builder.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CompileStaticHTML(CompiledModule compiled)
        {
            var sb = new StringBuilder();
            compiled.Form.DocumentTemplate.Compile(sb, 0);
            compiled.Form.StaticHtml = sb.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CollectStyleDependencies(CompiledFormSection compiled, HashSet<long> dependencies)
        {
            foreach(var styleReference in compiled.Styles)
            {
                long styleId = styleReference.StyleId;
                if(!dependencies.Contains(styleId))
                    dependencies.Add(styleId);
            }
        }

        /// <summary>
        /// Registers each dependency id under the module's compile id and writes them all in one
        /// RunUpdate. Each id is narrowed from long to int before it is registered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveDependencies(ITransaction tx, long compileId, IEnumerable<long> dependencies)
        {
            var writer = new DependencyUpdater(compileId);
            foreach(var dependency in dependencies)
                writer.RegisterDependency((int)dependency);
            writer.RunUpdate(tx);
        }

        public IEnumerable<ParseResult> ParseResults 
            => _parsed.Values;

        /// <summary>
        /// The indexer throws KeyNotFoundException when the id was not parsed in this instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Module GetParsedModule(long moduleId)
            => _parsed[moduleId].Module;

        /// <summary>
        /// Inserts a new compile record flagged with errors under the connection's current
        /// timestamp, then compiles the object with that same timestamp, and the compile writes its
        /// result through SaveUpdate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CompileSingleNewObject(ITransaction tx, long objectId)
        {
            var timeStamp = tx.Parent.GetCurrentTimeStamp();
            new CompileRecord(objectId, timeStamp) {HasErrors = true}.SaveAsNew(tx);
            CompileSingleObject(tx, objectId, timeStamp);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CompileSingleObject(ITransaction tx, long objectId)
        {
            DateTime timeStamp = tx.Parent.GetCurrentTimeStamp();
            CompileSingleObject(tx, objectId, timeStamp);
        }

        /// <summary>
        /// Runs a complete Compile with a new bridge holding only this id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CompileSingleObject(ITransaction tx, long objectId, DateTime ts)
        {
            var compiler = new CompilerBridge(ts);
            compiler.AddObject(objectId);
            compiler.Compile(tx);
        }

        /// <summary>
        /// Counts parsed modules and forms only, not every queued object.
        /// </summary>
        public int Count 
            => _parsed.Count;

        /// <summary>
        /// Holds one parsed module or form with its externals. Dependencies stays null until
        /// BuildStubSystem has processed the result.
        /// </summary>
        public sealed class ParseResult
        {
            public Module Module { get; set; }
            public IEnumerable<string> Externals { get; set; }
            public IEnumerable<long> Dependencies { get; set; }
        }
    }
}
