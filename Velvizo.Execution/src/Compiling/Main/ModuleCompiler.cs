/*
 * Compiles a set of modules into a shared CompiledSystem in fixed phases. Run first registers each
 * module under its package and creates a ModuleCompileContext for it. It then compiles forms,
 * constants, functions, events and web services, in that order. Later phases read what earlier
 * ones stored on the compiled modules, such as the form section that context lookups use for
 * element identifiers and instance variables. Functions are compiled by a single compiler over the
 * whole batch, while the other phases run once per module.
 */
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Execution.SyntaxTree.Blocks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Main
{
    public sealed class ModuleCompiler
    {
        private readonly CompiledSystem _system;
        /// <summary>
        /// Modules that compare equal under Module's equality are stored once, so adding one twice
        /// does not compile it twice.
        /// </summary>
        private HashSet<Module> Modules { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        /// <summary>
        /// Each Run creates a fresh instance, and the batch function compiler shares it.
        /// </summary>
        private BatchCompileContext _context;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleCompiler(CompiledSystem system)
        {
            Modules = new HashSet<Module>();
            _system = system;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddModule(Module module)
        {
            Modules.Add(module);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Run()
        {
            // Forms are compiled first because the identifier lookups used by later phases read
            // Compiling.Form, and that property is only assigned in this step.
            BuildCompileContext();
            CompileForms();
            CompileConstants();
            CompileFunctions();
            CompileEvents();
            CompileWebServices();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildCompileContext()
        {
            _context = new BatchCompileContext(_system);
            foreach (var module in Modules)
            {
                // All modules of one package share a single CompiledPackage, found by package
                // name.
                var package = EnsurePackage(module.PackageId, module.PackageName);
                var compiledModule = new CompiledModule(module.ModuleType, module.Id);
                package.Modules.Add(module.Id, module.Name, compiledModule);
                _context.ModuleContexts.Add(new ModuleCompileContext(module, compiledModule, _system));
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompiledPackage EnsurePackage(long packageId, string packageName)
        {
            // Packages are matched by name only. When the name is absent, a new package is created
            // with the given id and added under both id and name.
            if (_system.Packages.TryGetValue(packageName, out CompiledPackage package))
            {
                return package;
            }
            package = new CompiledPackage(packageId);
            _system.Packages.Add(packageId, packageName, package);
            return package;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompileConstants()
        {
            foreach (var compileContext in _context.ModuleContexts)
            {
                var compiler = new ModuleConstantCompiler();
                compiler.Compile(compileContext);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompileFunctions()
        {
            var compiler = new FunctionCompiler(_context);
            compiler.Compile();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompileForms()
        {
            foreach (var compileContext in _context.ModuleContexts)
            {
                var form = compileContext.Module.Form;
                // A module without a form skips both form steps and still gets a null Form
                // assigned.
                if (form != null)
                {
                    BuildVirtualDocument(form, compileContext);
                    CompileFormElements(form, compileContext.Module);
                }
                // The form is assigned after its document template and elements are built, so
                // later phases see the finished section.
                compileContext.Compiling.Form = form;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildVirtualDocument(CompiledFormSection form, ModuleCompileContext context)
        {
            var builder = new VirtualDocumentBuilder(form.StaticHtml, context.CurrentPackageId, context.CurrentModuleId);
            form.DocumentTemplate = builder.Build();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompileFormElements(CompiledFormSection form, Module module)
        {
            var compiler = new FormElementsCompiler(form, module);
            compiler.Compile();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompileEvents()
        {
            foreach (var compileContext in _context.ModuleContexts)
            {
                var compiler = new EventCompiler(compileContext);
                compiler.Compile();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompileWebServices()
        {
            foreach (var compileContext in _context.ModuleContexts)
            {
                foreach (var webservice in compileContext.Module.WebServices.Values)
                {
                    // A separate compiler instance runs for each web service of each module.
                    var compiler = new WebserviceCompiler(webservice, compileContext);
                    compiler.Compile();
                }
            }
        }
    }
}
