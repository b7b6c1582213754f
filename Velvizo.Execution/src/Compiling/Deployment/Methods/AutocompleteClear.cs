/*
 * A compiled statement that empties the lookup list of the element named by ElementId. It applies
 * a DeltaClearLookup aimed at that element through the context's document controller. No
 * expression is evaluated, so Execute does all its work synchronously.
 */
using System;
using System.Threading.Tasks;
using Velvizo.Extensibility;
using System.Runtime.CompilerServices;
using System.Data.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
	[Serializable]
	internal sealed class AutocompleteClear: ICompiledMethod, ICompiledStatement
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public AutocompleteClear ()
		{
		}

		string elementIdField;
		public string ElementId {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return elementIdField; }
			[MethodImpl (MethodImplOptions.NoInlining)]
			set { elementIdField = value; }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public Task<StatementExecutionResult> Execute (IExecutionContext context)
		{
			var documentController = context.GetDocumentController ();
			var clear = new DeltaClearLookup ();
			// ElementId is used unchanged as the ElementTarget.
			clear.Target = new ElementTarget (ElementId);
			documentController.Apply (clear);
			// Task.FromResult returns an already completed task, so Execute needs no async state
			// machine.
			return Task.FromResult (StatementExecutionResult.None);
		}
	}
}
