namespace Velvizo.Execution.Compiling.Deployment.Library
{
	using Expressions;
	using Extensibility.Operation;
	using Running;
	using System.Threading.Tasks;
	using Setters;
	using System;
	using System.Globalization;

	/// <summary>
	/// The "string.TryParseDatetime()" API function.
	/// This function is immutable.
	/// </summary>
	[System.Serializable]
	internal sealed class StringTryParseDatetime : ICompiledExpression
	{
		/// <summary>
		/// Gets or sets the expression evaluating to a text.
		/// </summary>
		/// <value>
		/// The text.
		/// </value>
		public ICompiledExpression Value { get; set; }

		/// <summary>
		/// Gets or sets the setter to be called when successful.
		/// </summary>
		/// <value>
		/// The setter.
		/// </value>
		public ICompiledSetter Parsed { get; set; }

		/// <summary>
		/// Gets or sets the (optional) expression evaluating to the name of a culture.
		/// </summary>
		/// <value>
		/// The name of the culture.
		/// </value>
		public ICompiledExpression OptionalCultureName { get; set; }

		/// <summary>
		/// Performs the operation
		/// </summary>
		/// <param name="context">The context of execution.</param>
		/// <returns>The value to which this API function evaluates.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			string text = (string)(await Value.Execute(context));
			if (OptionalCultureName == null)
			{
				return await ExecuteDefaultCulture(context, text);
			}
			else
			{
				return await ExecuteSpecificCulture(context, text);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		async Task<Cell> ExecuteDefaultCulture(IExecutionContext context, string text)
		{
			DateTime result;
			// This overload parses with the current culture, so one input can give different dates
			// on machines with different settings. Null or unparsable text returns false instead
			// of throwing.
			if (DateTime.TryParse(text, out result))
			{
				await Parsed.SetValue(context, result);
				return (Cell)true;
			}
			else
			{
				// The target is cleared to an empty cell on failure, so it never keeps a value
				// from an earlier run.
				await Parsed.SetValue(context, new Cell());
				return (Cell)false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		async Task<Cell> ExecuteSpecificCulture(IExecutionContext context, string text)
		{
			// The culture expression is evaluated after the text, and only when one was supplied.
			string cultureName = (string)(await OptionalCultureName.Execute(context));
			// A neutral name such as "fr" becomes the specific culture "fr-FR". An unknown name
			// throws rather than making the function return false, so only the text itself decides
			// success.
			CultureInfo culture = CultureInfo.CreateSpecificCulture(cultureName);
			DateTime result;
			if (DateTime.TryParse(text, culture, DateTimeStyles.None, out result))
			{
				await Parsed.SetValue(context, result);
				return (Cell)true;
			}
			else
			{
				await Parsed.SetValue(context, new Cell());
				return (Cell)false;
			}
		}
	}
	/// <summary>
	/// The "string.TryParseDatetime.Invariant()" API function.
	/// This function is immutable.
	/// </summary>
	[System.Serializable]
	internal sealed class StringTryParseDatetimeInvariant : ICompiledExpression
	{
		/// <summary>
		/// Gets or sets the expression evaluating to a text.
		/// </summary>
		/// <value>
		/// The text.
		/// </value>
		public ICompiledExpression Value { get; set; }

		/// <summary>
		/// Gets or sets the setter to be called when successful.
		/// </summary>
		/// <value>
		/// The setter.
		/// </value>
		public ICompiledSetter Parsed { get; set; }

		/// <summary>
		/// Performs the operation
		/// </summary>
		/// <param name="context">The context of execution.</param>
		/// <returns>The value to which this API function evaluates.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			string text = (string)(await Value.Execute(context));
			DateTime result;
			// The invariant culture makes the result the same on every machine. For example,
			// "03/04/2024" is always read month first, as 4 March 2024.
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			{
				await Parsed.SetValue(context, result);
				return (Cell)true;
			}
			else
			{
				// As with the culture-aware function, failure stores an empty cell and the
				// function returns false.
				await Parsed.SetValue(context, new Cell());
				return (Cell)false;
			}
		}
	}
}
