using System;

namespace Velvizo.ModelerEngine.Styles
{
    /// <summary>
    /// Represents a Css Token for lexing.
    /// </summary>
    internal sealed class CssToken
    {
        /// <summary>Stores the value for the <see cref="Type" /> property.</summary>
        CssTokenType _type;
        /// <summary>Stores the value for the <see cref="Text" /> property.</summary>
        string _text;
        /// <summary>Stores the value for the <see cref="Line" /> property.</summary>
        int _line;
        /// <summary>Stores the value for the <see cref="Column" /> property.</summary>
        int _column;

        /// <summary>
        /// The type of token
        /// </summary>
        public CssTokenType Type
        {
            // Tokens are mutable. The lexer and parser only set them through the constructor.
            get => _type;
            set => _type = value;
        }
        /// <summary>
        /// The text which makes up the token
        /// </summary>
        public string Text
        {
            get => _text;
            set => _text = value;
        }
        /// <summary>
        /// The line on which this token resides.
        /// </summary>
        public int Line
        {
            get => _line;
            set => _line = value;
        }
        /// <summary>
        /// The column on which this token resides.
        /// </summary>
        public int Column
        {
            get => _column;
            set => _column = value;
        }
        /// <summary>
        /// Creates an instance of this type.
        /// </summary>
        /// <param name="type">The type of token</param>
        /// <param name="text">The text associated with the token</param>
        /// <param name="line">The line on which this token occurs</param>
        /// <param name="column">The column on which this token occurs</param>
        public CssToken(CssTokenType type, string text, int line, int column)
        {
            Type = type;
            Text = text;
            Line = line;
            Column = column;
        }
        /// <summary>
        /// String-verson of this type
        /// </summary>
        /// <returns>The text</returns>
        public override string ToString()
        {
            // ToString returns only the text, without the type or position.
            return Text;
        }
    }
}
