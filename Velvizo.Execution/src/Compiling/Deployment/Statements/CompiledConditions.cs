using System;

using System.Collections.Generic;
using Velvizo.Database.Structure;
using System.Threading.Tasks;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Statements {
	/// <summary>
	/// Compiled set of conditions
	/// </summary>
	[Serializable()]
	public sealed class CompiledConditions {
		#region Instance properties
		/// <summary>
		/// Compiled condition clauses
		/// </summary>
		public List<CompiledWhereClause> Conditions { get; private set; }
		#endregion

		#region Construction
		/// <summary>
		/// Builds a new <see cref="CompiledConditions"/> instance.
		/// </summary>
		public CompiledConditions() {
			Conditions = new List<CompiledWhereClause>();
		}
		#endregion

		#region Operation
		/// <summary>
		/// Executes this object
		/// </summary>
		/// <param name="context">
		/// Context of the execution
		/// </param>
		/// <returns>
		/// Task that completes to a list of conditions
		/// </returns>
		public async Task<List<WhereConditionSpecs>> Execute(IExecutionContext context) {
			var ret = new List<WhereConditionSpecs>();
			// Clauses are evaluated one after another in list order, each awaited before the next,
			// so the output keeps the same order; an empty list yields an empty result.
			foreach (var with in Conditions) {
				var cond = new WhereConditionSpecs() {
					FieldId = with.FieldId,
					Operator = with.Operation
				};
				// If a value expression throws, the whole call fails and no partial list is
				// returned.
				cond.Value = await with.Value.Execute(context);
				ret.Add(cond);
			}
			return ret;
		}
		#endregion
	}
}
