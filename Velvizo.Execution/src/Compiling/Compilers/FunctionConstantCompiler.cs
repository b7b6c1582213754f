/*
 * Compiles a constant declared inside a function. A name already defined at the current level is
 * reported as a duplicate and stops there. Otherwise the declaration's value is computed at
 * compile time and, only if that succeeds, the name and value are added to the compiling target's
 * constants.
 */
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Compilers
{
  internal sealed class FunctionConstantCompiler
  {
    private readonly ConstantDeclaration _declaration;
    private readonly FunctionCompileContext _context;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FunctionConstantCompiler(ConstantDeclaration declaration, FunctionCompileContext context)
    {
      _declaration = declaration;
      _context = context;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Compile()
    {
      if (_context.IdentifierDefinedInCurrentLevel(_declaration.FirstToken.Text))
      {
        // The first token is the constant's name, so the error points at it.
        _context.Errors.AddDuplicateName(_declaration.FirstToken);
        return;
      }
      Cell value;
      // On a false result nothing is published and the name stays free.
      if (CompileValue(out value))
      {
        PublishConstant(value);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CompileValue(out Cell value)
    {
      return _declaration.CompileValue(_context, out value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PublishConstant(Cell value)
    {
      _context.Compiling.Constants.Add(0L, _declaration.FirstToken.Text, value);
    }
  }
}
