/*
 * Records reference data for one HTML element and links it to a category object rather than a bare
 * enum, so many elements can share one HtmlElementCategoryMetadata instance. The constructor fills
 * element, category, code and description. Properties and TextContentProperty stay null until a
 * caller assigns them, and Url is rebuilt from Code on every read.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Velvizo.CommonUI.Reference
{
	public sealed class HtmlElementMetadata
	{
		public const string BaseURL = "https://developer.mozilla.org/en-US/docs/Web/HTML/Element/";

		public HtmlElementType Element
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public HtmlElementCategoryMetadata Category
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Code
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

		/// <summary>
		/// Starts null because the constructor never assigns it, so a caller has to set a HashSet
		/// before adding entries.
		/// </summary>
		public HashSet<string> Properties
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string TextContentProperty
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public HtmlElementMetadata(HtmlElementType type, HtmlElementCategoryMetadata category, string code, string description)
		{
			Element = type;
			Category = category;
			Code = code;
			Description = description;
		}

		public string Url
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// With a null Code the result is just the fixed prefix, since C# string
				// concatenation treats null as empty.
				return "UNREADABLE_STRING" + Code;
			}
		}
	}
}
