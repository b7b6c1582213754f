/*
 * Appends a carbon-copy recipient to the message returned by the context's email bridge, building
 * the recipient from two expressions evaluated at run time.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using static Velvizo.Execution.Compiling.Deployment.Library.EmailBridge;

namespace Velvizo.Execution.Compiling.Deployment.Library {
  [Serializable]
  sealed class WebEmailAddCC : Statements.ICompiledStatement {
    ICompiledExpression name;
    ICompiledExpression address;

    public ICompiledExpression Name {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => name;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => name = value;
    }

    public ICompiledExpression Address {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => address;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => address = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
      MessageRecord message = context.EmailBridge.GetVerifyMessage();
      var recipients = message.CC;
      Recipient recipient = new Recipient();
      // Name is evaluated before Address, and Add runs only after both complete, so if either
      // evaluation throws, the CC list is left unchanged.
      recipient.Name = (string) await Name.Execute(context);
      recipient.Address = (string) await Address.Execute(context);
      // A new Recipient is created on every execution, and this code does not check for an
      // existing entry before adding it.
      recipients.Add(recipient);
      return Execution.Running.StatementExecutionResult.None;
    }
  }
}
