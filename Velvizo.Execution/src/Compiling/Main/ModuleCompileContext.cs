/*
 * Module-level counterpart of the function context: it bundles the parsed module, the compiled
 * module being filled and the shared compiled system, and answers lookups from them. It has no
 * block stack and no local variables. Constants come from the compiled module, and instance
 * variables come from the compiled form section, which exists only for modules that have a form.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.SyntaxTree.Assistance;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Extensibility.Operation;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Main
{
    public sealed class ModuleCompileContext : ICompileContext
    {
        public Module Module { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public CompiledModule Compiling { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public CompiledSystem System { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleCompileContext(Module module, CompiledModule compiling, CompiledSystem system)
        {
            Module = module;
            Compiling = compiling;
            System = system;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetConstantValue(string name, out Cell value)
        {
            // Unlike the function context, there is no further fallback: a name missing from the
            // module's constants fails.
            return Compiling.Constants.TryGetValue(name, out value);
        }
        public ReadingErrors Errors { [MethodImpl(MethodImplOptions.NoInlining)] get => Module.Errors; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsEvent(string identifier)
        {
            // Scans the module's events in turn, comparing each event's function body identifier.
            // It returns true on the first match and false when the module has no events.
            foreach (var @event in Module.Events.Values)
            {
                if (@event.FunctionBody.Identifier == identifier)
                {
                    return true;
                }
            }
            return false;
        }
        public string CurrentPackageName { [MethodImpl(MethodImplOptions.NoInlining)] get => Module.PackageName; }
        public long CurrentPackageId { [MethodImpl(MethodImplOptions.NoInlining)] get => Module.PackageId; }

        public string CurrentModuleName { [MethodImpl(MethodImplOptions.NoInlining)] get => Module.Name; }
        public long CurrentModuleId { [MethodImpl(MethodImplOptions.NoInlining)] get => Module.Id; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IdentifierDefinedInCurrentLevel(string name)
        {
            // A name is taken at module level if it is a module constant or, when the module has a
            // form, a form variable.
            return Compiling.Constants.ContainsName(name) || (Compiling.Form != null && Compiling.Form.FormVariables.Contains(name));
        }
        public CompiledFormSection CompileForm
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Compiling.Form;
            }
        }
    }
}
