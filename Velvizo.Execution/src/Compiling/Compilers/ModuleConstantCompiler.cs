/*
 * Adds each constant declared in the module to the compiling constant table. If the identifier is
 * already defined at the current level, it reports a duplicate-name error instead.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Expressions;

  internal sealed class ModuleConstantCompiler
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Compile(ModuleCompileContext context)
    {
      foreach (ConstantDeclaration constant in context.Module.Constants.Values)
      {
        string identifier = constant.FirstToken.Text;
        if (context.IdentifierDefinedInCurrentLevel(identifier))
        {
          context.Errors.AddDuplicateName(constant.FirstToken);
          continue;
        }
        // A constant whose value does not compile is skipped, and no entry is added here.
        if (constant.CompileValue(context, out var value))
        {
          context.Compiling.Constants.Add(0, constant.Identifier, value);
        }
      }
    }
  }
}
