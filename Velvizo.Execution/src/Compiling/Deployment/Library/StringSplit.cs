using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Interfaces;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	/// <summary>
	/// Library function that splits Text by Delimiter into Array.
	/// </summary>
	[Serializable]
	internal sealed class StringSplit : ICompiledStatement
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<StatementExecutionResult> Execute(IExecutionContext context)
		{	string text			= (string)(await Text.Execute(context));
			string delimiter	= (string)(await Delimiter.Execute(context));
			// StringSplitOptions.None keeps empty entries, so "a,,b" split on "," yields three
			// items, and text with no delimiter yields one item holding the whole text.
			string[] textArray	= text.Split(new [] { delimiter }, StringSplitOptions.None);
			// Items are added to the array the variable already holds; nothing here clears it
			// first, so earlier children stay.
			ITreeArray array	= Array.GetArray(context);
			// Keys run from zero up to the upper bound inclusive, one per split item, matching the
			// order of the split.
			for (int ix = 0, jx = textArray.GetUpperBound(0); ix <= jx; ++ix)
			{	var item = textArray[ix];
				// The index is boxed as a nullable int so it converts to a numeric Cell key, not a
				// text key.
				array.AddChildWithValue((Cell)(int?)ix, (Cell)item);
			}	// for
			// Splitting never changes control flow, so the statement always returns None.
			return StatementExecutionResult.None;
		}	// Execute

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StringSplit()
		{
		}	// StringSplit

		/// <summary>
		/// An expression that is the original text.
		/// </summary>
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

		/// <summary>
		/// An expression that is the delimiter to use for dividing Text.
		/// </summary>
		public ICompiledExpression Delimiter
		{	[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{	return delimiterExpression;
			}	// getter

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{	delimiterExpression = value;
			}	// setter
		}	// Delimiter

		/// <summary>
		/// A variable reference to an array.
		/// </summary>
		public VariableReference Array
		{	[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{	return arrayReference;
			}	// getter

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{	arrayReference = value;
			}	// setter
		}	// Array

		private ICompiledExpression textExpression;
		private ICompiledExpression delimiterExpression;
		/// <summary>
		/// Resolved against the context on every run, so the array it names is looked up afresh
		/// each time.
		/// </summary>
		private VariableReference arrayReference;
	}	// StringSplit
}	// Velvizo.Execution.Compiling.Deployment.Library
