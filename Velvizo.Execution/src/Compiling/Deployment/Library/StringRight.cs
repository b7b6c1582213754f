/*
 * Returns the last Count characters of the string produced by the Text expression. Both
 * sub-expressions are evaluated in order, and then Substring starts at Length minus Count. For
 * "hello" with Count 3 the start is 5 - 3 = 2, giving "llo".
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{	[Serializable]
	internal sealed class StringRight : ICompiledExpression
	{	[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{	string text = (string)(await Text.Execute(context));
			int		count = (int)(await Count.Execute(context));
			// A Count above the text length or below zero makes Substring throw
			// ArgumentOutOfRangeException, and a Count of 0 yields an empty string.
			return (Cell)text.Substring(text.Length - count, count); }	// Execute

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StringRight()
		{
		}	// StringRight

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

		public ICompiledExpression Count
		{	[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{	return countExpression;
			}	// getter

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{	countExpression = value;
			}	// setter
		}	// Count

		/// <summary>
		/// Execute reads both expressions directly, so they must be assigned before it runs.
		/// </summary>
		private ICompiledExpression textExpression;
		private ICompiledExpression countExpression;
	}	// StringRight
}	// Velvizo.Execution.Compiling.Deployment.Library
