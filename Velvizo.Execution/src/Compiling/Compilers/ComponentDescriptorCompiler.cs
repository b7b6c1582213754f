/*
 * Turns a call argument that names a component into a component descriptor, preferring a form
 * resolved at compile time. Compile first tries the static path: the argument must be a single
 * identifier that parses as a Descriptor with a non-blank module name and that resolves to a form
 * module. On that path the call's argument count is then checked against the form's parameters.
 * Otherwise the argument is compiled as an expression and wrapped in a DynamicComponentDescriptor
 * together with the current package name.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Methods;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Velvizo.Execution.Compiling.Compilers { internal sealed class ComponentDescriptorCompiler {
   private readonly ICompileContext _context; private readonly FunctionCall _call; private readonly IExpression _parameter; private readonly int _firstParameterIndex;
   [MethodImpl(NoInlining)]
   public ComponentDescriptorCompiler(ICompileContext context, FunctionCall call, IExpression parameter, int firstParameterIndex)
      => (_context, _call, _parameter, _firstParameterIndex) = (context, call, parameter, firstParameterIndex);

   [MethodImpl(NoInlining)]
   public IComponentDescriptor Compile() {
      // A parameter count mismatch is recorded as an error, but the static component is still
      // returned.
      if (CompileStaticComponent(out var component, out var form, out var _)) {
         CheckParameterCount(form);
         return component;
      }
      return CompileDynamicComponent();
   }

   /// <summary>
   /// Returns true only when a form is found. The descriptor can still be set after a false result
   /// if the identifier parsed but no form matched.
   /// </summary>
   [MethodImpl(NoInlining)]
   public bool GetNameOfObjectCalled(out Descriptor descriptor)
      => CompileStaticComponent(out var _, out var _, out descriptor);

   [MethodImpl(NoInlining)]
   public bool CompileStaticComponent(out IComponentDescriptor component, out CompiledModule form, out Descriptor descriptor) {
      component = null;
      form = null;
      descriptor = null;
      if (_parameter is SingleIdentifier sid) {
         if (Descriptor.TryParse(sid.Identifier, out descriptor) && !string.IsNullOrWhiteSpace(descriptor.ModuleName)) {
            return CanFindForm(descriptor, out component, out form);
         }
      }
      return false;
   }

   [MethodImpl(NoInlining)]
   private bool CanFindForm(Descriptor descriptor, out IComponentDescriptor component, out CompiledModule form) {
      var package = CallAddress.FirstNonNull(descriptor.PackageName, _context.CurrentPackageName);
      var module =  CallAddress.FirstNonNull(descriptor.ModuleName, _context.CurrentModuleName);
      if (_context.System.Packages.TryGetValue(package, out var pkg) && pkg.Modules.TryGetValue(module, out form) && form.Type == ModuleType.Form) {
         component = new StaticComponentDescriptor(pkg.Id, form.Id, package, module);
         return true;
      }

      // The form is reset here because TryGetValue may have set it to a module that is not a form.
      component = null;
      form = null;
      return false;
   }

   [MethodImpl(NoInlining)]
   private void CheckParameterCount(CompiledModule form) {
      // For example, a form with 3 parameter variables and a first parameter index of 1 expects 4
      // call parameters, so a call with 5 records a mismatch.
      var expected = form.Form.ParameterVariableIds.Count + _firstParameterIndex;
      var actual = _call.Parameters.Count;
      if (expected != actual) {
         _context.Errors.AddParameterCountMismatch(_call.FirstToken, expected, actual);
      }
   }

   [MethodImpl(NoInlining)]
   private IComponentDescriptor CompileDynamicComponent() {
      // The error count is taken before compiling, so that a summary error can be inserted at that
      // position, ahead of any errors the expression adds.
      var index = _context.Errors.List.Count;
      var descriptor = _parameter.CompileExpression(_context);
      if (_context.Errors.List.Count > index) {
         _context.Errors.InsertAt(index, _parameter.FirstToken, "Component Descriptor is invalid");
      }

      return new DynamicComponentDescriptor() {
         LocalPackageName = _context.CurrentPackageName,
         Descriptor = descriptor
      };
   }
} }
