using Velvizo.Database.Interfaces;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Common
{	
	/// <summary>
	/// Methods common to multichannel DATA
	/// </summary>
	static internal class DataMethods
	{
		/// <summary>
		/// Executes the given method within a transaction.
		/// If a current transaction exists, then the method is executed within that context.
		/// Otherwise, a new transaction is started, the method executed, and the transaction committed.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="executeInternal">The method to execute.</param>
		/// <returns>The result of the method.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static internal async Task<StatementExecutionResult> ExecuteWithinTransaction(IExecutionContext context, Func<IExecutionContext, Task<StatementExecutionResult>> executeInternal)
		{
			var connection = context.Database;
			// A statement nested inside an open transaction joins it and leaves commit or rollback
			// to that transaction's owner.
			var currentTransaction = connection.GetCurrentTransaction();
			if (currentTransaction == null)
			{
				// Commit is reached only if executeInternal completes; an exception skips it, and
				// disposal of the transaction then ends it.
				using (var transaction = connection.BeginTransaction())
				{
					var result = await executeInternal(context);
					// The result is taken before commit, so a failing commit throws instead of
					// returning that result.
					transaction.Commit();
					return result;
				}
			}
			else
			{
				return await executeInternal(context);
			}
		}
	}
}
