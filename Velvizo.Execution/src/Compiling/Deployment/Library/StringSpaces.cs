/*
 * Builds a string made only of spaces, whose length is the integer produced by the Count
 * sub-expression, so a Count of 3 yields three spaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{	[Serializable]
	internal sealed class StringSpaces : ICompiledExpression
	{	[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{	int count = (int)(await Count.Execute(context));
			// A Count of 0 gives an empty string, and a negative Count makes the String
			// constructor throw ArgumentOutOfRangeException.
			return (Cell)new String(' ', count); }	// Execute

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StringSpaces()
		{
		}	// StringSpaces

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
		/// Null until the Count setter runs.
		/// </summary>
		private ICompiledExpression countExpression;
	}	// StringSpaces
}	// Velvizo.Execution.Compiling.Deployment.Library
