/*
 * Evaluates a link, stores its result as the context's redirect address, and reports Return rather
 * than None, the same result CompiledReturn gives.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Execution.Compiling.Deployment.Statements {


[global::System.Serializable]
internal sealed class CompiledNavigation : ICompiledStatement {
	
	private readonly CompiledLink _link;
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CompiledNavigation(CompiledLink link) {
		_link = link;
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		// The document check comes before both link evaluation and the redirect assignment.
		context.VerifyHasDocument(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(50));
	
		var nid = await _link.Execute(context);
		context.RedirectAddress = (string) nid;
		
		return StatementExecutionResult.Return;
	}
}
}
