/*
 * Runs a while loop: the condition is evaluated and converted to bool before every pass, and the
 * block runs while it is true. A Return from the block ends the loop and is handed to the caller,
 * while Break only leaves this loop.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Running;
using System;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Statements
{
  [Serializable]
  internal sealed class CompiledWhile : ICompiledStatement
  {

    #region Properties

    public ICompiledExpression Condition { get; set; }
    public CompiledBlock Block { get; set; }

    #endregion


    #region Interface methods

    public async Task<StatementExecutionResult> Execute(IExecutionContext context)
    {
      while ((bool)(await Condition.Execute(context)))
      {
        StatementExecutionResult result = await Block.Execute(context);
        // Return stops the loop and propagates outward; Break stops the loop here; any other block result keeps looping.
        if (result == StatementExecutionResult.Return)
        {
          return StatementExecutionResult.Return;
        }
        if (result == StatementExecutionResult.Break)
        {
          break;
        }
      }
      // Both a normal exit and a Break report None, so a Break never reaches enclosing statements.
      return StatementExecutionResult.None;
    }

    #endregion

  }

}
