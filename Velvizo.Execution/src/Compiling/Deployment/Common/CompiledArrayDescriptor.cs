using Velvizo.Execution.Running;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Common
{
	/// <summary>
	/// Specifies the variable and subscript(s) of an array element.
	/// </summary>
	[Serializable]
	internal sealed class CompiledArrayDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CompiledArrayDescriptor"/> class.
		/// </summary>
		/// <param name="variableId">The variable ID.</param>
		/// <param name="local"><c>true</c> if a local variable; otherwise, <c>false</c>.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompiledArrayDescriptor(int variableId, bool local)
		{
			// The list starts empty; subscripts are added after construction, and an empty list
			// makes the descriptor name the whole array variable.
			this.Subscripts = new List<ICompiledExpression>();

			this.VariableId = variableId;
			this.Local = local;
		}

		/// <summary>
		/// Gets the value of this array element.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns>A <see cref="Task"/> encapsulating the resulting <see cref="Cell"/> value.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> GetArrayValue(IExecutionContext context)
		{
			var node = await this.GetNode(context);
			// A missing element reads as a default cell rather than null, so callers never see an
			// absent node.
			return node == null ? new Cell() : node.RootValue;
		}

		/// <summary>
		/// Gets the VariableId.
		/// </summary>
		/// <value>The VariableId.</value>
		public int VariableId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		/// <summary>
		/// Gets the Local indicator.
		/// </summary>
		/// <value>The Local indicator.</value>
		public bool Local { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		/// <summary>
		/// Gets the Subscripts.
		/// </summary>
		/// <value>The Subscripts.</value>
		public List<ICompiledExpression> Subscripts { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Gets the ITreeArray node indicated by this descriptor.
		/// </summary>
		/// <param name="context">Context to use in resolving the variable</param>
		/// <returns>The ITreeArray node indicated by this descriptor.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<ITreeArray> GetNode(IExecutionContext context)
		{
			return this.GetNode(context, 0);
		}

		/// <summary>
		/// Gets the ITreeArray node indicated by this descriptor.
		/// </summary>
		/// <param name="context">Context to use in resolving the variable, if this descriptor does not point to the tree itself.</param>
		/// <param name="levelsUp">The number of levels to go up the tree.</param>
		/// <returns>The ITreeArray node indicated by this descriptor.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<ITreeArray> GetNode(IExecutionContext context, int levelsUp)
		{
			ITreeArray current = this.GetBaseNode(context);
			// bottom is the index of the last subscript to walk; with 3 subscripts and levelsUp 1
			// it is 1, so only the first two are applied and the parent of the element comes back.
			// If levelsUp is at least the subscript count, the base node itself is returned.
			for (int subIndex = 0, bottom = this.Subscripts.Count - 1 - levelsUp; current != null && subIndex <= bottom; subIndex++)
			{
				// Subscripts are evaluated one at a time, left to right, and only while the walk
				// continues, so later subscript expressions are not executed once a level is
				// missing.
				var subscript = await this.Subscripts[subIndex].Execute(context);

				// The return value is ignored; when no child exists, child is null and the loop
				// stops with a null result.
				current.TryGetChild(subscript, out var child);

				// The cast means every child node must be a TreeArray.
				current = (TreeArray)child;
			}

			return current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ITreeArray GetBaseNode(IExecutionContext context)
		{
			return context.GetArray(this.VariableId, this.Local);
		}

		/// <summary>
		/// Ensures that the ITreeArray node indicated by this descriptor exists.
		/// </summary>
		/// <param name="context">Context to use in resolving the variable, if this descriptor does not point to the tree itself.</param>
		/// <param name="levelsUp">The number of levels to go up the tree.</param>
		/// <returns>The ITreeArray node indicated by this descriptor.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<ITreeArray> EnsureNode(IExecutionContext context, int levelsUp)
		{
			// Unlike GetNode, the base array is prepared rather than just looked up, so current is
			// not checked for null here.
			ITreeArray current = this.EnsureBaseNode(context);

			for (int subIndex = 0, bottom = this.Subscripts.Count - 1 - levelsUp; subIndex <= bottom; subIndex++)
			{
				var subscript = await this.Subscripts[subIndex].Execute(context);

				// Missing levels are created as the walk goes, so after this loop every node on
				// the path exists; existing nodes are reused, never replaced.
				if (current.TryGetChild(subscript, out var child))
					current = (TreeArray)child;
				else
					current = (TreeArray)current.AddChild(subscript);
			}

			return current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ITreeArray EnsureBaseNode(IExecutionContext context)
		{
			return context.GetPrepareArray(this.VariableId, this.Local);
		}
	}
}
