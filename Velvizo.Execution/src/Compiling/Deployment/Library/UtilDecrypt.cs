/*
 * Evaluates the Encrypted expression first and the Password expression second, reading both as
 * strings. It returns Crypt.Decrypt's result for the pair, converted to a Cell.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;
using System;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
  [Serializable]
  internal sealed class UtilDecrypt : ICompiledExpression
  {
    public ICompiledExpression Encrypted { get; set; }
    public ICompiledExpression Password { get; set; }

    public async Task<Cell> Execute(IExecutionContext context)
    {
      string encrypted = (string)await Encrypted.Execute(context);
      string password = (string)await Password.Execute(context);

      var decrypted = Crypt.Decrypt(encrypted, password);
      return (Cell)decrypted;
    }
  }
}
