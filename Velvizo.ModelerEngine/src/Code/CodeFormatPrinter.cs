/*
 * Builds an RTF document from a plain text string, coloring and underlining it per character. The
 * constructor sizes three per-character maps (fore color index, highlight index, underline flag)
 * to the text and seeds the color table. Callers then mark inclusive ranges with SetForeColor,
 * SetBackColor and SetUnderline, and finally call ToRTF. ToRTF writes the header, a color table of
 * every color registered so far, and the body, emitting formatting codes only where a character's
 * format differs from the previous one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Velvizo.ModelerEngine.Code
{
    public sealed class CodeFormatPrinter
    {
        private readonly string _text;
        private readonly string _font;

        private readonly Color _defaultForeColor;
        private readonly Color _defaultBackColor;

        private readonly StringBuilder _builder;
        /// <summary>
        /// Maps each color to its RTF color table index; _colorList keeps the same colors in index
        /// order for printing.
        /// </summary>
        private readonly Dictionary<Color, int> _colors;
        private readonly List<Color> _colorList;

        /// <summary>
        /// Per-character color table indexes, one slot for each character of _text.
        /// </summary>
        private readonly int[] _forecolor;
        private readonly int[] _backcolor;

        private readonly bool[] _underline;
        
        public CodeFormatPrinter(string text, string font, Color defaultForeColor, Color defaultBackColor)
        {
            _builder = new StringBuilder();
            _colors = new Dictionary<Color, int>();
            _colorList = new List<Color>();
            _text = text;
            _font = font;
            _defaultForeColor = defaultForeColor;
            _defaultBackColor = defaultBackColor;
            // Registers the defaults first, so the fore color gets index 1 and the back color
            // index 2, unless both are equal.
            AddDefaultColorsToTable();
            _forecolor = new int[_text.Length];
            _backcolor = new int[_text.Length];
            _underline = new bool[_text.Length];
            InitializeDocumentMap();
        }

        private void AddDefaultColorsToTable()
        {
            GetColorIndex(_defaultForeColor);
            GetColorIndex(_defaultBackColor);
        }

        private void InitializeDocumentMap()
        {
            var forecolor = GetColorIndex(_defaultForeColor);
            for (var i = 0; i < _text.Length; i++)
            {
                _forecolor[i] = forecolor;
                // Zero selects the empty first slot of the color table, so no highlight color is
                // written until SetBackColor marks a range.
                _backcolor[i] = 0;
                _underline[i] = false;
            }
        }

        /// <summary>
        /// Marks characters start through end inclusive; an index outside the text throws
        /// IndexOutOfRangeException. Where ranges overlap, later calls overwrite earlier ones.
        /// </summary>
        public void SetForeColor(int start, int end, Color color)
        {
            var index = GetColorIndex(color);
            for (var i = start; i <= end; i++)
                _forecolor[i] = index;
        }

        public void SetBackColor(int start, int end, Color color)
        {
            var index = GetColorIndex(color);
            for (var i = start; i <= end; i++)
                _backcolor[i] = index;
        }

        public void SetUnderline(int start, int end)
        {
            for (var i = start; i <= end; i++)
                _underline[i] = true;
        }

        private int GetColorIndex(Color color)
        {
            if (_colors.TryGetValue(color, out var index))
                return index;
            // Indexes start at 1 because the table printed by PrintColorTable begins with an empty
            // entry at 0. Example: defaults black and white get 1 and 2, a first new color blue
            // gets 3, and asking for blue again returns 3.
            index = _colors.Count + 1;
            _colors.Add(color, index);
            _colorList.Add(color);
            return index;
        }

        public string ToRTF()
        {
            // Clears only the output buffer, so ToRTF can be called again and reflects the current
            // maps and colors.
            _builder.Clear();
            PrintHeader();
            PrintColorTable();
            PrintBodyStart();
            PrintSegments();
            PrintBodyEnd();
            return _builder.ToString();
        }

        private void PrintHeader()
        {
            _builder.Append(@"{\rtf1\ansi\ansicpg1252\deff0\deflang9226{\fonttbl{\f0\fnil\fcharset0 ");
            _builder.Append(_font);
            _builder.AppendLine(@";}}");
        }

        private void PrintColorTable()
        {
            _builder.Append(@"{\colortbl ;");
            for (var index = 0; index < _colorList.Count; index++)
            {
                var color = _colorList[index];
                _builder.Append(@"\red");
                _builder.Append(color.R.ToString(CultureInfo.InvariantCulture));
                _builder.Append(@"\green");
                _builder.Append(color.G.ToString(CultureInfo.InvariantCulture));
                _builder.Append(@"\blue");
                _builder.Append(color.B.ToString(CultureInfo.InvariantCulture));
                _builder.Append(';');
            }
            _builder.AppendLine("}");
        }

        private void PrintBodyStart()
        {
            _builder.AppendLine(@"{\pard");
        }

        private void PrintBodyEnd()
        {
            _builder.AppendLine("}}}");
        }

        private void PrintSegments()
        {
            // Opens the group that the three closing braces of PrintBodyEnd end, together with the
            // paragraph and document groups.
            _builder.Append(@"{\cf ");
            var forecolor = -1;
            var backcolor = -1;
            var underline = false;
            for (var i = 0; i < _text.Length; i++)
            {
                PrintFormatChanges(ref forecolor, ref backcolor, ref underline, i);
                PrintCharacter(_text[i]);
            }
        }

        private void PrintFormatChanges(ref int forecolor, ref int backcolor, ref bool underline, int index)
        {
            var newforecolor = _forecolor[index];
            var newbackcolor = _backcolor[index];
            var newunderline = _underline[index];

            var change = false;
            AddChangeForeColor(ref forecolor, newforecolor, ref change);
            AddChangeBackColor(ref backcolor, newbackcolor, ref change);
            AddChangeUnderline(newunderline, ref underline, ref change);
            AddExtraSpaceIfChanges(change);
        }

        private void AddChangeForeColor(ref int forecolor, int newforecolor, ref bool change)
        {
            if (newforecolor != forecolor)
            {
                _builder.Append(@"\cf");
                _builder.Append(newforecolor.ToString(CultureInfo.InvariantCulture));
                forecolor = newforecolor;
                change = true;
            }
        }

        private void AddChangeBackColor(ref int backcolor, int newbackcolor, ref bool change)
        {
            if (newbackcolor != backcolor)
            {
                _builder.Append(@"\highlight");
                _builder.Append(newbackcolor.ToString(CultureInfo.InvariantCulture));
                backcolor = newbackcolor;
                change = true;
            }
        }

        private void AddChangeUnderline(bool newunderline, ref bool underline, ref bool change)
        {
            const string Underline = @"\ul";

            if (newunderline != underline)
            {
                if (newunderline)
                    _builder.Append(Underline);
                else
                    _builder.Append(@"\ulnone");
                underline = newunderline;
                change = true;
            }
        }

        private void AddExtraSpaceIfChanges(bool change)
        {
            // The space ends the control word; without it a text digit after \cf3 would be read as
            // part of it, for example as \cf35.
            if (change)
                _builder.Append(' ');
        }

        private void PrintCharacter(char c)
        {
            if (c == '\n')
            {
                // Each line feed becomes a paragraph break; the appended newline only makes the
                // output easier to read.
                _builder.AppendLine(@"\par");
                return;
            }

            // Backslash and braces are RTF syntax and must be escaped to appear as text.
            if (c == '\\' || c == '{' || c == '}')
            {
                _builder.Append("\\" + c.ToString());
                return;
            }

            if (c <= 127)
            {
                _builder.Append(c);
                return;
            }

            _builder.Append(@"{\u");
            _builder.Append(System.Convert.ToUInt32(c));
            _builder.Append(@"?}");
        }
    }
}
