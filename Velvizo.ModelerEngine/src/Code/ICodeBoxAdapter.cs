using System.Drawing;

using Velvizo;
using Velvizo.Execution.Lexing;

namespace Velvizo.ModelerEngine.Code {
    /// <summary>
    /// Code box adapter
    /// </summary>
    public interface ICodeBoxAdapter {
        /// <summary>
        /// Gets paletted color
        /// </summary>
        /// <param name="type">Token color type</param>
        /// <returns>Color</returns>
        System.Drawing.Color GetPaletteColor(TokenColorType type);

        /// <summary>
        /// Paints text
        /// </summary>
        /// <param name="start">Start index</param>
        /// <param name="length">Text length</param>
        /// <param name="color">Color</param>
        void PaintText(int start, int length, Color color);
    }
}
