using System;

using System.Threading.Tasks;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Statements {
	/// <summary>
	/// Compiled debug-in statement
	/// </summary>
	[Serializable()]
	internal sealed class CompiledDebugIn : ICompiledStatement {
		#region Instance properties
		/// <summary>
		/// Expression whose value is sent to the debugger
		/// </summary>
		public Expressions.ICompiledExpression Expression { get; set; }
		#endregion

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
		public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
			// The value is evaluated before being sent, so the debugger receives the computed
			// result rather than the expression.
			var result = await Expression.Execute(context);
			context.DebugValue(result);
			// Debug output never alters control flow, so execution continues normally.
			return StatementExecutionResult.None;
		}
		#endregion
	}
}
