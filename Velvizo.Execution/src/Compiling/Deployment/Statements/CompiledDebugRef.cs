using System;

using Velvizo.Database.Structure;
using Velvizo.Execution.Running;
using System.Threading.Tasks;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Expressions;

namespace Velvizo.Execution.Compiling.Deployment.Statements {
	/// <summary>
	/// Compiled debug-ref statement
	/// </summary>
	[Serializable()]
	public sealed class CompiledDebugRef : ICompiledStatement {
		#region Instance properties
		/// <summary>
		/// Identifier of the variable
		/// </summary>
		public int VariableId { get; set; }

		/// <summary>
		/// Whether the variable is local
		/// </summary>
		public bool Local { get; set; }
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
		public Task<StatementExecutionResult> Execute(IExecutionContext context) {
			var t = context.GetArray(VariableId, Local);
			// A variable without an array still sends an empty tree, so the debugger always
			// receives a reference.
			if (t == null) {
				context.DebugReference(new TreeArray());
			} else {
				// The current variable value is stored on the stored array itself before copying,
				// so this statement also changes that array's RootValue.
				t.RootValue = context.GetVariableValue(VariableId, Local);
				TreeArray result = new TreeArray();
				// The debugger receives a copy, so the tree it holds is a separate instance from
				// the variable's array.
				result.CopyFrom(t);
				context.DebugReference(result);
			}
			return Task.FromResult(StatementExecutionResult.None);
		}
		#endregion
	}
}
