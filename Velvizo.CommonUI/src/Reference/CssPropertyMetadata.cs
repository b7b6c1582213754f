/*
 * Carries reference data for one CSS property: the enum value, a code string, suggestion text and
 * a description. The constructor fills all four, and the public setters leave them writable
 * afterward.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI.Reference
{
	public sealed class CssPropertyMetadata
	{
		public const string BaseURL = "https://developer.mozilla.org/en-US/docs/Web/CSS/";

		public CssProperty Property
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string CssCode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Suggestions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Description
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CssPropertyMetadata(CssProperty property, string code, string suggestions, string descriptions)
		{
			// The parameter named descriptions goes into the singular Description property; none
			// of the four values is validated, so nulls pass through unchanged.
			Property = property;
			CssCode = code;
			Suggestions = suggestions;
			Description = descriptions;
		}
	}
}
