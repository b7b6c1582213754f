/*
 * Compiles a call whose first argument names a target as a descriptor, producing either a link to
 * a form or a literal URL for a stylesheet or image. CompileExpression parses the first argument's
 * identifier as a Descriptor, resolves the package and module, and then tries form, style and
 * image in that order. These lookups share state through _descriptor, _moduleName and _form, so
 * CanFindPackage and CanFindForm must run before CompileLink, which reads _form. Statement use
 * wraps the result in a navigation or URL statement and records an unconditional return.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Globalization;
  using System.Runtime.CompilerServices;
  using Velvizo.CommonUI.Reference;
  using Velvizo.Execution.Compiling.Deployment.Blocks;
  using Velvizo.Execution.Compiling.Deployment.Common;
  using Velvizo.Execution.Compiling.Deployment.Expressions;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;
  using Velvizo.Execution.SyntaxTree.Interfaces;

  internal sealed class NavigateCompiler
  {
    public const string NavigateProcedure = "navigate";

    public const string LinkFunction = "link";

    private readonly FunctionCompileContext _context;

    private readonly FunctionCall _call;

    private string _moduleName;

    private Descriptor _descriptor;

    private CompiledModule _form;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public NavigateCompiler(FunctionCompileContext context, FunctionCall call)
    { 
      _context = context;
      _call = call;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TryCompileExpression(FunctionCompileContext context, FunctionCall call, out ICompiledExpression compiled)
    {
      // Only calls named link are handled here, and they compile with autoDispose false. Any other
      // name returns false with compiled set to null.
      if (call.Identifier == "link")
      {
        NavigateCompiler compiler = new NavigateCompiler(context, call);
        compiled = compiler.CompileExpression(false);
        return true;
      }
      compiled = null;
      return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledExpression CompileExpression(bool autoDispose)
    {
      // The checks short-circuit: the first argument must be a bare identifier, it must parse as a
      // descriptor, and its package must exist. If any check fails, control falls through to the
      // error below.
      if (_call.Parameters.Count > 0 && _call.Parameters[0] is SingleIdentifier identifier &&
        Descriptor.TryParse(identifier.Identifier, out _descriptor) && CanFindPackage(out CompiledPackage package))
      {
        // When the descriptor names no module, the current module's name is used.
        _moduleName = CallAddress.FirstNonNull(_descriptor.ModuleName, _context.CurrentModuleName);
        if (CanFindForm(package))
        {
          return CompileLink(autoDispose);
        }
        // A form found under the module name takes priority over a stylesheet or image library
        // with the same name.
        if (CanFindStyle(package) || CanFindImage(package))
        {
          return CompileURL();
        }
      }
      // The error points at the first argument when there is one, otherwise at the call itself. A
      // literal 0 stands in for the result.
      var errorToken = _call.Parameters.Count > 0 ? _call.Parameters[0].FirstToken : _call.FirstToken;
      _context.Errors.Add(errorToken, "No se logra determinar el formulario, archivo de imágenes o CSS que debe recuperar la función.");
      return new CompiledLiteral(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanFindPackage(out CompiledPackage package)
    {
      // When the descriptor names no package, the current package's name is used.
      string packageName = CallAddress.FirstNonNull(_descriptor.PackageName, _context.CurrentPackageName);
      return _context.System.Packages.TryGetValue(packageName, out package);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanFindForm(CompiledPackage package)
    {
      // Clearing _form on failure stops a module that was found by name but is not a form from
      // staying in the field.
      if (package.Modules.TryGetValue(_moduleName, out _form) && _form.Type == ModuleType.Form)
      {
        return true;
      }
      _form = null;
      return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanFindStyle(CompiledPackage package)
    {
      // A stylesheet matches only when the descriptor has no tail or a blank one.
      return string.IsNullOrWhiteSpace(_descriptor.Tail) && package.Styles.ContainsName(_moduleName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanFindImage(CompiledPackage package)
    {
      // An image needs an image library named like the module and a non-empty tail that is a key
      // in that library's images.
      return package.ImageLibs.TryGetValue(_moduleName, out CompiledImageLib imageLib) && !string.IsNullOrEmpty(_descriptor.Tail) &&
        imageLib.Images.ContainsKey(_descriptor.Tail);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private CompiledLink CompileLink(bool autoDispose)
    {
      CompiledLink link = new CompiledLink()
      {
        TargetObjectId = _form.Id,
        OptionalPackageName = _descriptor.PackageName,
        ObjectName = _moduleName,
        AutoDispose = autoDispose
      };
      
      // The count is checked before the arguments are compiled, so a mismatch is reported but
      // every extra argument is still compiled and added.
      VerifyParameterCount();
      AddParameters(link);
      return link;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ICompiledExpression CompileURL()
    {
      // Arguments after the descriptor are reported as an error and are never compiled.
      if (_call.Parameters.Count > 1)
      {
        _context.Errors.Add(_call.Parameters[1].FirstToken, "Se requiere solo un parámetro para recuperar una hoja de estilos o una imagen.");
      }
      return new CompiledLiteral(BuildURL());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string BuildURL()
    {
      // For example, a tail of X gives the left URL followed by /X. A blank tail leaves the left
      // URL unchanged.
      string url = _descriptor.BuildLeftURL();
      if (!string.IsNullOrWhiteSpace(_descriptor.Tail))
      {
        url += "/" + _descriptor.Tail;
      }
      return url;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement CompileStatement()
    {
      // Statements compile with autoDispose true, unlike the link expression path. They always
      // count as an unconditional return, even when the result is the error literal.
      ICompiledExpression expression = CompileExpression(true);
      _context.NotifyUnconditionalReturn();
      if (expression is CompiledLink cl)
      {
        return new CompiledNavigation(cl);
      }
      // Anything other than a link, including the error literal, becomes a URL statement.
      return new CompiledURL
      {
        URL = expression
      };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddParameters(CompiledLink link)
    {
      // The index starts at 1 to skip the descriptor argument. The remaining arguments are
      // compiled in order.
      for (int i = 1; i < _call.Parameters.Count; i++)
      {
        IExpression parameter = _call.Parameters[i];
        link.Parameters.Add(parameter.CompileExpression(_context));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VerifyParameterCount()
    {
      // The first argument is the descriptor, so given excludes it. For example, a call with 3
      // arguments to a form with 2 parameter variables passes the check.
      int given = _call.Parameters.Count - 1;
      int expected = _form.Form.ParameterVariableIds.Count;
      if (given != expected)
      {
        string error = "El formulario acepta " + expected.ToString(CultureInfo.InvariantCulture) + " parámetro(s) pero hay " + given.ToString(CultureInfo.InvariantCulture) + " parámetro(s).";
        _context.Errors.Add(_call.FirstToken, error);
      }
    }
  }
}
