/*
 * Merges one tree node into another: the right-hand descriptor is read, the left-hand descriptor's
 * parent array is obtained, and the right node is merged under the left side's last subscript.
 * Both descriptors are assigned through the properties before Execute runs, and Execute always
 * reports None so execution continues.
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
internal sealed class CompiledMerge : ICompiledStatement {
	
	private CompiledArrayDescriptor _leftSide;
	
	private CompiledArrayDescriptor _rightSide;
	
	public CompiledArrayDescriptor LeftSide {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get {
			return _leftSide;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set {
			_leftSide = value;
		}
	}
	
	public CompiledArrayDescriptor RightSide {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get {
			return _rightSide;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set {
			_rightSide = value;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public async Task<StatementExecutionResult> Execute(IExecutionContext context) {
		// The left side goes through EnsureNode while the right side only uses GetNode; the merge
		// key is evaluated last, after both nodes have been obtained.
		var treeArray = await LeftSide.EnsureNode(context, 1);
		var node = await RightSide.GetNode(context);
		var index = await LeftSide.Subscripts[LeftSide.Subscripts.Count - 1].Execute(context);
		treeArray.Merge(index, node);
		return StatementExecutionResult.None;
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CompiledMerge() {
	}
}
}
