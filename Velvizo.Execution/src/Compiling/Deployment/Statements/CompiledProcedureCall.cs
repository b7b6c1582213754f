/*
 * Runs a function call as a statement: the call is awaited for its side effects, its value is
 * dropped, and execution continues with a None result.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Execution.Compiling.Deployment.Statements {


[global::System.Serializable]
internal sealed class CompiledProcedureCall : ICompiledStatement {
	
	/// <summary>
	/// Holds the call to run; it must be assigned before Execute, since Execute dereferences it
	/// without a null check.
	/// </summary>
	private CompiledFunctionCall _functionCall;
	
	public CompiledFunctionCall FunctionCall {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get {
			return _functionCall;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set {
			_functionCall = value;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		var _ = await FunctionCall.Execute(context);
		return StatementExecutionResult.None;
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CompiledProcedureCall() {
	}
}
}
