/*
 * Runs an expression only for its effects, awaiting it and discarding the resulting cell. As a
 * statement it always reports None, so it never breaks out of or returns from enclosing code.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
  [Serializable]
  internal sealed class VoidAssignment : ICompiledStatement
  {

    #region Properties

    public ICompiledExpression Expression { get; set; }

    #endregion


    #region Interface methods

    public async Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      await Expression.Execute(context);
      return StatementExecutionResult.None;
    }

    #endregion

  }

}
