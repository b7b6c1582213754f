/*
 * Removes one entry from a tree array: the descriptor locates the array holding the target, and
 * its last subscript selects the entry to prune. Execute always reports None.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Execution.Compiling.Deployment.Statements {


[global::System.Serializable]
internal sealed class CompiledPrune : ICompiledStatement {
	
	private CompiledArrayDescriptor _descriptor;
	
	public CompiledArrayDescriptor Descriptor {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get {
			return _descriptor;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set {
			_descriptor = value;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		var treeArray = await Descriptor.GetNode(context, 1);
		// A missing array means there is nothing to prune; the last subscript is then not
		// evaluated at all, so any side effects of that expression are skipped.
		if (treeArray != null) {
			var index = await Descriptor.Subscripts[Descriptor.Subscripts.Count - 1].Execute(context);
			treeArray.Prune(index);
		}
		return StatementExecutionResult.None;
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CompiledPrune() {
	}
}
}
