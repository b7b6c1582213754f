/*
 * Declares a text effect spanning StartIndex to EndIndex that prints itself into a StringBuilder.
 */
using System.Text;

using Velvizo;

namespace Velvizo.ModelerEngine.Code {
    interface IRichTextEffect {
        
        int StartIndex { get; }

        int EndIndex { get; }


        void Print(StringBuilder builder);

    }
}
