/*
 * Describes one HTML element category with its enum value, a display name and a description;
 * unlike the other metadata classes here it is not sealed, so it can be subclassed.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI.Reference
{
	public class HtmlElementCategoryMetadata
	{
		public HtmlElementCategory CategoryType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Name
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
		public HtmlElementCategoryMetadata(HtmlElementCategory category, string name, string description)
		{
			// Stores the arguments as given, without null checks.
			CategoryType = category;
			Name = name;
			Description = description;
		}
	}
}
