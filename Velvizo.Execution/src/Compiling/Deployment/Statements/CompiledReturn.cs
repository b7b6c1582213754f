/*
 * Evaluates the return expression, stores its value as the context's return value, and reports
 * Return instead of None.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Execution.Compiling.Deployment.Statements {


[global::System.Serializable]
internal sealed class CompiledReturn : ICompiledStatement {
	
	private ICompiledExpression _returnExpression;
	
	public ICompiledExpression ReturnExpression {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get {
			return _returnExpression;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set {
			_returnExpression = value;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		var cell = await ReturnExpression.Execute(context);
		// The value is stored before the Return result is handed back, so it is already in the
		// context when that result is seen.
		context.SetReturnValue(cell);
		return StatementExecutionResult.Return;
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CompiledReturn() {
	}
}
}
