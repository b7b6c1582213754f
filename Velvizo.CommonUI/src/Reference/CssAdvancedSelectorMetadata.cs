/*
 * Holds one descriptive record for an advanced CSS selector: its kind, the family it belongs to,
 * its text and a description. The constructor copies its four arguments straight into public
 * properties. Those properties stay settable afterward, so nothing keeps them consistent once the
 * object is built.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI.Reference
{
	public sealed class CssAdvancedSelectorMetadata
	{
		public CssAdvancedSelectorType SelectorType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public CssAdvancedSelectorFamily Family
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Text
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
		public CssAdvancedSelectorMetadata(CssAdvancedSelectorType type, CssAdvancedSelectorFamily family, string text, string description)
		{
			// No argument is checked, so a null text or description is stored as given.
			SelectorType = type;
			Family = family;
			Text = text;
			Description = description;
		}
	}
}
