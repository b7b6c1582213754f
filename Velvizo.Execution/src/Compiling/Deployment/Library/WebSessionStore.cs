/*
 * Stores a value under a name in the execution context. After the document check, the Name
 * expression runs and its stored-string form is checked. Only then does the Value expression run,
 * and its cell is passed to context.Store; the statement produces no result.
 */
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class WebSessionStore :
		ICompiledStatement
	{
		public ICompiledExpression Name { get; set; }
		public ICompiledExpression Value { get; set; }

		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{
			context.VerifyHasDocument("web v* session store");
			string name = Extensibility.Operation.Cell.ToStoredString(await this.Name.Execute(context));
			// A null or empty name throws ArgumentException here, so Value is never evaluated and
			// nothing is stored.
			WebSessionStore.VerifyNonNullName(name);
			Extensibility.Operation.Cell value = await this.Value.Execute(context);
			context.Store(name, value);
			return StatementExecutionResult.None;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void VerifyNonNullName(string name)
		{
			if (String.IsNullOrEmpty(name))
				throw new System.ArgumentException("Nonempty name is required.");
		}
	}
}
