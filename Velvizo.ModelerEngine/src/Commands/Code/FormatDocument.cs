/*
 * Renders source code to RTF. A printer is created with the code, the font, the regular-text color
 * and the background color. Three passes then mark it up in a fixed order: syntax colors from
 * FormatCode, then search matches, then error underlines, before the RTF is read back. Search
 * matches set colors again on characters the syntax pass may already have colored. Code, Colors
 * and Errors are read without null checks; Search may be null.
 */
using Velvizo.Execution.Lexing;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Front;
using System.Collections.Generic;
using System.Drawing;

namespace Velvizo.ModelerEngine.Commands.Code
{
    public sealed class FormatDocument : ICommand
    {
        #region Interface

        public RequestRecord Request { get; }
        public ResponseRecord Response { get; }

        public IResponse GetResponse()
        {
            return Response;
        }

        #endregion

        #region Constructor

        public FormatDocument()
        {
            Request = new RequestRecord();
            Response = new ResponseRecord();
        }

        #endregion

        #region Methods

        public void Execute()
        {
            // One printer is shared by all three passes, which call it in the order below.
            var printer = new CodeFormatPrinter(
                Request.Code,
                Request.Fontname,
                Request.Colors.ColorMap[TokenColorType.RegularText],
                Request.Colors.DefaultBackgroundColor);

            PaintParseTokens(printer);
            PaintSearchResults(printer);
            PaintErrors(printer);

            Response.Success = true;
            Response.RTF = printer.ToRTF();
        }

        private void PaintParseTokens(CodeFormatPrinter printer)
        {
            // The whole code is passed as one segment, so each tag's Start is already a position
            // in the document.
            var cmd = new FormatCode()
            {
                Request = { TextSegment = Request.Code, SegmentOffset = 0 }
            };
            cmd.Execute();

            foreach (var tag in cmd.Response.Tags)
            {
                // Every TokenColorType that appears in a tag, plus RegularText, needs an entry in
                // ColorMap, or the indexer throws.
                Color color = Request.Colors.ColorMap[tag.ColorType];
                // Tags carry a start and a length, but the printer takes an inclusive end: Start 2
                // with Length 5 covers characters 2 through 6.
                printer.SetForeColor(tag.Start, tag.Start + tag.Length - 1, color);
            }
        }

        private void PaintSearchResults(CodeFormatPrinter printer)
        {
            var search = Request.Search;
            // Searching is skipped when no search is given or its term is null or empty.
            if (search != null && !string.IsNullOrEmpty(search.Term))
                PaintValidSearch(printer);
        }

        private void PaintValidSearch(CodeFormatPrinter printer)
        {
            var search = Request.Search;
            var colors = Request.Colors;

            // The search covers the whole document, with End set to the last character index.
            var cmd = new LocalSearcher(new DocumentSearchParameters
            {
                Code = Request.Code,
                MatchCase = search.MatchCase,
                MatchRegex = search.MatchRegex,
                MatchWord = search.MatchWord,
                Term = search.Term,
                Start = 0,
                End = Request.Code.Length - 1
            });

            foreach (var result in cmd.Search())
            {
                // Each match gets both the search foreground and the search background over the
                // same range.
                int end = result.GetEndPosition();
                printer.SetForeColor(result.Position, end, colors.SearchForeColor);
                printer.SetBackColor(result.Position, end, colors.SearchBackColor);
            }
        }

        private void PaintErrors(CodeFormatPrinter printer)
        {
            // Errors is enumerated without a null check, and each Start and End is passed to the
            // printer unchanged.
            foreach (var error in Request.Errors)
                printer.SetUnderline(error.Start, error.End);
        }
        #endregion

        #region Classes

        /// <summary>
        /// Holds the inputs to Execute; Code, Colors and Errors must be set before it runs.
        /// </summary>
        public sealed class RequestRecord
        {
            public string Code { get; set; }
            public string Fontname { get; set; }
            public ColorSettings Colors { get; set; }
            public SearchRecord Search { get; set; }
            public List<ErrorHighlight> Errors { get; set; }
        }

        public sealed class SearchRecord
        {
            public string Term { get; set; }
            public bool MatchCase { get; set; }
            public bool MatchWord { get; set; }
            public bool MatchRegex { get; set; }
        }

        public sealed class ColorSettings
        {
            /// <summary>
            /// Looked up by token color type for each syntax tag, and for RegularText when the
            /// printer is built.
            /// </summary>
            public IReadOnlyDictionary<TokenColorType, Color> ColorMap { get; set; }
            public Color DefaultBackgroundColor { get; set; }
            public Color ErrorUnderlineColor { get; set; }
            public Color SearchForeColor { get; set; }
            public Color SearchBackColor { get; set; }
        }

        public sealed class ErrorHighlight
        {
            public int Start { get; set; }
            public int End { get; set; }
        }

        public sealed class ResponseRecord : IResponse
        {
            /// <summary>
            /// Set only after all three passes have finished.
            /// </summary>
            public string RTF { get; set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }
        }
        #endregion
    }
}
