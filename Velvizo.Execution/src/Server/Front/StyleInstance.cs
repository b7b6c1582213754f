/*
 * Renders one style reference as HTML, copying the style's id and HRef at construction together
 * with a prefix number. PrintForWeb picks the form by prefix: zero gives a stylesheet link element
 * ending in a line break, and any other value gives an inline style element. That element's rule
 * sets the background image of the li element whose id is "$_$" followed by the prefix.
 */
using System.Text;
using Velvizo.Execution.Server.VirtualDom;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.Front
{
	internal sealed class StyleInstance
	{
		private long _styleId;
		private string _hRef;
		private int _prefix;
		public long StyleId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _styleId;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_styleId = value;
			}
		}
		public string HRef
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _hRef;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_hRef = value;
			}
		}
		public int Prefix
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _prefix;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_prefix = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public StyleInstance(VirtualDocumentStyle style, int prefix)
		{
			StyleId = style.StyleId;
			HRef = style.HRef;
			Prefix = prefix;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void PrintForWeb(StringBuilder builder)
		{
			// Negative prefixes also take the component branch, printed with their minus sign.
			if(Prefix == default(int))
			{
				PrintDocumentStyle(builder);
			}
			else
			{
				PrintComponentStyle(builder);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrintDocumentStyle(StringBuilder builder)
		{
			builder.Append("<link rel=\"stylesheet\" type=\"text/css\" href=\"");
			// HRef is written as given, without escaping.
			builder.Append(HRef);
			builder.AppendLine("\"/>");
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrintComponentStyle(StringBuilder builder)
		{
			builder.Append("<style type=\"text/css\">");
			builder.Append("li#");
			builder.Append("$_$");
			// Invariant culture keeps the digits plain; with Prefix 7 and HRef a.png the output is
			// <style type="text/css">li#$_$7{background-image:url(a.png);}</style>.
			builder.Append(Prefix.ToString(CultureInfo.InvariantCulture));
			builder.Append("{background-image:url(");
			builder.Append(HRef);
			// Unlike the link form, no line break is added.
			builder.Append(");}</style>");
		}
	}
}
