/*
 * Evaluates three sub-expressions in turn, Text, Old and New, and awaits each one before the next
 * starts. It returns Text with every occurrence of Old swapped for New. The match is ordinal and
 * case-sensitive, so Text "a-b-c" with Old "-" and New "+" gives "a+b+c".
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{	[Serializable]
	internal sealed class StringReplace : ICompiledExpression
	{	[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{	string text =	(string)(await Text.Execute(context));
			// Old must not come out empty or null, because string.Replace throws on either.
			string oldValue	= (string)(await Old.Execute(context));
			// A null New removes each match rather than replacing it.
			string newValue	= (string)(await New.Execute(context));
			return (Cell)text.Replace(oldValue, newValue);
		}	// Execute

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StringReplace()
		{
		}	// StringReplace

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

		public ICompiledExpression Old
		{	[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{	return oldExpression;
			}	// getter

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{	oldExpression = value;
			}	// setter
		}	// Old

		public ICompiledExpression New
		{	[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{	return newExpression;
			}	// getter

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{	newExpression = value;
			}	// setter
		}	// New

		/// <summary>
		/// All three fields stay null until their setters run, and Execute reads each one.
		/// </summary>
		private ICompiledExpression textExpression;
		private ICompiledExpression oldExpression;
		private ICompiledExpression newExpression;
	}	// StringReplace
}	// Velvizo.Execution.Compiling.Deployment.Library
