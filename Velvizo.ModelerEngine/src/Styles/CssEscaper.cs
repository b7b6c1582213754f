using System.Text;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Escapes text for a CSS value by turning characters outside a printable Latin-1 set into
    /// hexadecimal escapes.
    /// </summary>
    internal static class CssEscaper
    {
        // CSS escapes: https://developer.mozilla.org/en-US/docs/Web/CSS/CSS_Syntax#Escaped_code_points
        public static string FormatCssValue(string value)
        {
            StringBuilder builder = new StringBuilder();
            // Works per UTF-16 unit, so a surrogate pair becomes two separate escapes.
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (IsPrintable(c))
                {
                    builder.Append(c);
                }
                else
                {
                    PrintSpecialCharacter(builder, c);
                }
            }
            return builder.ToString();
        }

        private static bool IsPrintable(char c)
        {
            // Tab, newline and other control characters are escaped, so a newline becomes "\A ".
            if (c < 0x20) // General Control characters
            {
                return false;
            }
            // Any character above Latin-1 is escaped, e.g. U+20AC becomes "\20AC ".
            if (c > 0xFF) // Outside the Latin-1 Unicode character set
            {
                return false;
            }
            switch (c)
            {
                case '\u0081':  // Unused code
                case '\u008D':  // Unused code
                case '\u008F':  // Unused code
                case '\u0090':  // Unused code
                case '\u009D':  // Unused code
                case '\u00A0':  // No-Break Space character
                case '\u00AD':  // Soft Hyphen character
                    return false;
            }
            return true;
        }

        private static void PrintSpecialCharacter(StringBuilder builder, char c)
        {
            builder.Append('\\');
            int unicode = GetUnicodeNumber(c);
            // A trailing space ends the escape, so a following hex digit character is not read
            // as part of it.
            builder.Append(unicode.ToString("X"));
            builder.Append(' ');
        }

        private static int GetUnicodeNumber(char c)
        {
            char[] chars = new char[] { c };
            // Encoding.Unicode is little-endian UTF-16, so this returns the char's code unit.
            return System.BitConverter.ToUInt16(Encoding.Unicode.GetBytes(chars), 0);
        }
    }
}
