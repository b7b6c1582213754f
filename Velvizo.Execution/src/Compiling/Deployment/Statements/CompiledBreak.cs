using System;

using System.Threading.Tasks;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Statements {
	/// <summary>
	/// Compiled break statement
	/// </summary>
	[Serializable()]
	internal sealed class CompiledBreak : ICompiledStatement {
		#region ICompiledStatement members
		/// <summary>
		/// Executes this object
		/// </summary>
		/// <param name="context">
		/// Context of the execution
		/// </param>
		/// <returns>
		/// Task that completes to the execution result
		/// </returns>
		public Task<StatementExecutionResult> Execute(IExecutionContext context) {
			// Returns an already completed task, since stopping the loop needs no evaluation; the
			// enclosing loop acts on the Break result.
			return Task.FromResult(StatementExecutionResult.Break);
		}
		#endregion
	}
}
