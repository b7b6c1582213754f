/*
 * Evaluates Value as a date and Format as a format string, then formats the date with
 * DateTime.ToString, using a named culture when a culture expression is given.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Execution.Compiling.Deployment.Library
{
	[Serializable]
	internal sealed class StringFormatDate : ICompiledExpression
	{
		public ICompiledExpression Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression Format { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public ICompiledExpression OptionalCultureName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<Cell> Execute(IExecutionContext context)
		{
			var value = (DateTime)(Cell)await Value.Execute(context);
			// As in StringFormatDecimal: value, format, then culture; with no culture the current
			// thread culture applies.
			var format = (string)(Cell)await Format.Execute(context);
			// The test is on the expression, not on its value, so a culture expression that
			// evaluates to null is still passed on to CreateSpecificCulture.
			if (OptionalCultureName is null)
				return (Cell)value.ToString(format);
			// CreateSpecificCulture also accepts a neutral name and maps it to a specific culture,
			// e.g. "fr" to "fr-FR", so day and month names follow that culture.
			var culture = System.Globalization.CultureInfo.CreateSpecificCulture((string)(Cell)await OptionalCultureName.Execute(context));
			return (Cell)value.ToString(format, culture);
		}
	}
}
