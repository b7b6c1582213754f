/*
 * Compiles the functions of every module context in the batch in two passes. The first pass
 * registers a CompiledFunction header for each function, holding its full name, its visibility,
 * whether it returns a value and its parameter variables. The second pass looks each header up by
 * name and compiles the function body into it. Registering all headers before compiling any body
 * means every header already exists when a body is compiled.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Blocks;

namespace Velvizo.Execution.Compiling.Compilers
{
  internal sealed class FunctionCompiler
  {
    private readonly BatchCompileContext _context;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FunctionCompiler(BatchCompileContext context)
    {
      _context = context;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Compile()
    {
      // Order matters here: CompileStatements looks up each header by name, so RegisterHeaders
      // must run first.
      RegisterHeaders();
      CompileStatements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RegisterHeaders()
    {
      foreach (var context in _context.ModuleContexts)
      {
        foreach (var function in context.Module.Functions.Values)
        {
          RegisterHeader(context, function);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RegisterHeader(ModuleCompileContext context, Function function)
    {
      var text = function.TokenName.Text;
      // The name is checked against both functions and constants already registered, so a function
      // cannot share a name with either. A clash gets an error and no new header.
      if ((context.Compiling.Functions.ContainsName(text)) ||
        (context.Compiling.Constants.ContainsName(text)))
      {
        context.Module.Errors.AddDuplicateName(function.TokenName);
        return;
      }
      RegisterNewHeader(context, function);
      // Only an error entry is added; the header is already registered.
      CheckPublicInForm(context, function);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CheckPublicInForm(ModuleCompileContext context, Function function)
    {
      // A non-null CompileForm marks a single-form target, where a public function gets an error
      // entry but still compiles.
      if ((context.CompileForm != null) && (function.Public))
        context.Module.Errors.Add(function.TokenName, 
          "This function is public but the target is a single-form package. The function will not be accessible from scripts other than the form's.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RegisterNewHeader(ModuleCompileContext context, Function function)
    {
      var compiled = new CompiledFunction
      {
        Public = function.Public,
        FullName = GetFunctionFullName(context, function),
      };
      compiled.Signature.ReturnsValue = function.ReturnsValue;
      // Each parameter becomes a variable of the compiled function, and its variable index is
      // stored in the signature alongside its sense and name.
      foreach (var param in function.Parameters)
      {
        int varIndex;
        if (compiled.Variables.Contains(param.Name))
        {
          var msg = string.Format("Duplicate parameter name '{0}'.", param.Name);
          context.Errors.Add(function.TokenName, msg);
          // A repeated name still gets a signature entry, pointing at index 0, so the signature
          // keeps one entry per declared parameter. For example, with parameters (a, a), the first
          // a gets the index returned by Add and the second gets 0 after the error.
          varIndex = 0;
        }
        else varIndex = compiled.Variables.Add(param.Name);
        compiled.Signature.Parameters.Add(Parameter.Compile(param.Sense, varIndex, param.Name));
      }
      context.Compiling.Functions.Add(0, function.TokenName.Text, compiled);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetFunctionFullName(ModuleCompileContext context, Function function)
    {
      // For example, package "p", module "m" and function "f" give "function-p:m:f".
      return "function-" + context.CurrentPackageName + ":" + context.CurrentModuleName + ":" + function.TokenName.Text;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CompileStatements()
    {
      foreach (var context in _context.ModuleContexts)
      {
        foreach (var function in context.Module.Functions.Values)
        {
          CompileStatementsFunction(context, function);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CompileStatementsFunction(ModuleCompileContext moduleContext, Function function)
    {
      var text = function.TokenName.Text;
      // Bodies are compiled only for names that have a registered header.
      if (moduleContext.Compiling.Functions.ContainsName(text))
      {
        var compiled = moduleContext.Compiling.Functions.GetFromName(text);
        var context = new FunctionCompileContext(compiled, moduleContext, function, ContextType.FunctionContext);
        compiled.MainBlock = function.Body.CompileBlock(context, BlockTypes.MainBlock);
        // LastBlockReturned reflects whether the main block ended in an unconditional return, for
        // instance one reported by IfElseCompiler. A value-returning function without one gets an
        // error at the body's closing token.
        if ((function.ReturnsValue) && (!context.LastBlockReturned))
        {
          moduleContext.Errors.Add(function.Body.ClosingToken,
            "Not all paths of the function return a value.");
        }
      }
    }
  }
}
