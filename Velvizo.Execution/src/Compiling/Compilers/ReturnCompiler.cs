/*
 * Compiles a return statement and checks that having or lacking a return expression matches
 * whether the enclosing function returns a value.
 */
namespace Velvizo.Execution.Compiling.Compilers
{
  using System.Runtime.CompilerServices;
  using Velvizo.Execution.Compiling.Deployment.Statements;
  using Velvizo.Execution.Compiling.Main;
  using Velvizo.Execution.SyntaxTree.Statements;

  internal sealed class ReturnCompiler
  {
    private readonly ReturnStatement _statement;

    private readonly FunctionCompileContext _context;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ReturnCompiler(ReturnStatement statement, FunctionCompileContext context)
    {
      _statement = statement;
      _context = context;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICompiledStatement Compile()
    {
      // The unconditional return is recorded before validation, so it is noted even when an error
      // is reported below.
      _context.NotifyUnconditionalReturn();
      if (_statement.ReturnExpression == null)
      {
        // A mismatch only adds an error. A statement is still produced, either an empty return
        // here or a compiled expression below.
        if (_context.Function.ReturnsValue)
        {
          _context.Errors.Add(_statement.FirstToken, "Si la función debe devolver un valor, deberá incluir la expresión de retorno.");
        }
        return new CompiledEmptyReturn();
      }
      if (!_context.Function.ReturnsValue)
      {
        _context.Errors.Add(_statement.FirstToken, "Si la función no puede devolver un valor, deberá omitir la expresión de retorno.");
      }
      return new CompiledReturn
      {
        ReturnExpression = _statement.ReturnExpression.CompileExpression(_context)
      };
    }
  }
}
