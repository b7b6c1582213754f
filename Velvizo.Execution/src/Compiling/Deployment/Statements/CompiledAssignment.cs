using System;

using System.Threading.Tasks;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Statements {
	/// <summary>
	/// Compiled assignment statement
	/// </summary>
	[Serializable()]
	internal sealed class CompiledAssignment : ICompiledStatement {
		#region Instance properties
		/// <summary>
		/// Target of the assignment
		/// </summary>
		public Setters.ICompiledSetter Setter { get; set; }

		/// <summary>
		/// Expression whose value is assigned
		/// </summary>
		public Expressions.ICompiledExpression Expression { get; set; }
		#endregion

		#region Construction
		/// <summary>
		/// Builds a new <see cref="CompiledAssignment"/> instance.
		/// </summary>
		/// <param name="setter">
		/// Target of the assignment
		/// </param>
		/// <param name="expression">
		/// Expression whose value is assigned
		/// </param>
		public CompiledAssignment(Setters.ICompiledSetter setter, Expressions.ICompiledExpression expression) {
			Setter = setter;
			Expression = expression;
		}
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
			// The setter is captured before the expression is awaited, so a change to the Setter
			// property during evaluation does not redirect this assignment.
			var operation = Setter;
			// The value is fully evaluated before the target is touched, so an expression that
			// fails leaves the target unchanged.
			var result = await Expression.Execute(context);
			await operation.SetValue(context, result);
			return StatementExecutionResult.None;
		}
		#endregion
	}
}
