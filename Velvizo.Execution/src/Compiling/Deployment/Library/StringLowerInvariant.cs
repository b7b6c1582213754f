/*
 * Evaluates the Text sub-expression, converts the resulting Cell to a string and returns its
 * lowercase form under the invariant culture, so "ABC" gives "abc" whatever the thread's current
 * culture is.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{	[Serializable]
	internal sealed class StringLowerInvariant : ICompiledExpression
	{	[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{	return (Cell)((string)await Text.Execute(context)).ToLowerInvariant();
		}	// Execute

		/// <summary>
		/// Text is left unset here; it must be assigned before Execute runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public StringLowerInvariant()
		{
		}	// StringLowerInvariant

		public ICompiledExpression Text
		{	[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{	return textExpression;
			}	// getter

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{	textExpression = value;
			}	// setter
		}	// Text

		private ICompiledExpression textExpression;
	}	// StringLowerInvariant
}	// Velvizo.Execution.Compiling.Deployment.Library
