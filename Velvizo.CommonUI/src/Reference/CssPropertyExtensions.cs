using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI.Reference
{
    public static class CssPropertyExtensions
    {
        /// <summary>
        /// The code a property is written with: a CSS property's code from its metadata, and for an
        /// element property its attribute name, which is its lower-cased member name but for the
        /// members named after what they mean.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCssCode(this CssProperty property)
        {
            switch (property)
            {
                case CssProperty.HrefLanguage: return "hreflang";
                case CssProperty.ReversedList: return "reversed";
                case CssProperty.OnEvent: return "on";
                default: return HtmlReference.GetPropertyCode(property) ?? property.ToString().ToLowerInvariant();
            }
        }
    }
}
