using System;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Represents a CssPropertyLexer instance which parses CSS property names and values.
    /// </summary>
    internal static class CssPropertyLexer
    {
        /// <summary>
        /// Attempts to parse a property key and value.
        /// </summary>
        /// <param name="text">The text to parse.</param>
        /// <param name="property">An output property</param>
        /// <param name="value">An output value.</param>
        /// <returns>True if the code worked, otherwise false</returns>
        public static bool TryParseProperty(string text, out string property, out string value)
        {
            // A quote before the colon means the text is a quoted value, not a property. For
            // example, "\"a:b\"" gives quote index 0 and colon index 2, so it is rejected.
            int startOfValue = text.IndexOf('\"');
            int idxOfColon = text.IndexOf(":");

            // color: blue;
            if (idxOfColon > 0 && idxOfColon < (text.Length - 1))
            {
                if ((startOfValue == -1) || (startOfValue > idxOfColon))
                {
                    property = text.Substring(0, idxOfColon).Trim();
                    // Only the first colon splits the text, so "url: a:b" gives the value "a:b".
                    value = text.Substring(idxOfColon + 1).Trim();
                    return true;
                }
            }
            property = null;
            value = null;
            return false;
        }
    }
}
