/*
 * Builds a list of colored spans for a text segment from two passes. A plain scan marks each run
 * from "//" to the next newline as a comment, and a lexer pass keeps each token whose color type
 * is not regular text. Each pass fills its own queue, and a final merge drains both into
 * Response.Tags ordered by start position, so both passes must run before the merge. The queues
 * and the tag list belong to the instance and are cleared at the start of each Execute.
 */
using Velvizo.Execution.Lexing;
using Velvizo.ModelerEngine.Front;
using System;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Commands.Code
{
    public sealed class FormatCode : ICommand
    {
        public const string DelimiterLeft = "//";
        public const string DelimiterRight = "\n";

        #region Members

        private readonly Vocabulary _vocabulary;
        /// <summary>
        /// Filled in ascending start order, because each search for "//" resumes where the previous
        /// span ended.
        /// </summary>
        private readonly Queue<Highlight> _comments;
        /// <summary>
        /// Filled in the order the lexer returns tokens.
        /// </summary>
        private readonly Queue<Highlight> _keywords;
        #endregion

        #region Interface

        public RequestInfo Request { get; }
        public ResponseInfo Response { get; }

        public IResponse GetResponse()
        {
            return Response;
        }

        #endregion

        #region Constructor

        internal FormatCode()
        {
            _vocabulary = new Vocabulary();
            Request = new RequestInfo();
            Response = new ResponseInfo();
            _comments = new Queue<Highlight>();
            _keywords = new Queue<Highlight>();
        }

        #endregion

        #region Methods

        public void Execute()
        {
            // Without this, a second Execute on the same instance would append to the spans left
            // from the first run.
            ClearPreviousResults();
            ProcessLineComments();
            ProcessText();
            CollectTags();
            Response.Success = true;
        }

        private void ClearPreviousResults()
        {
            _comments.Clear();
            _keywords.Clear();
            Response.Tags.Clear();
        }

        private void ProcessText()
        {
            var lexer = new Lexer(Request.TextSegment, _vocabulary);
            var current = lexer.NextToken();
            // Stops at the end-of-file token, which is never recorded itself.
            while (current.TokenType != TokenTypes.TokenEOF)
            {
                ProcessToken(current);
                current = lexer.NextToken();
            }
        }

        private void ProcessToken(IToken token)
        {
            // Regular text is left out, so the response holds only spans that need a color; the
            // span length is the length of the token's text.
            if (token.ColorType != TokenColorType.RegularText)
                _keywords.Enqueue(new Highlight
                {
                    Start = token.CharIndex,
                    Length = token.Text.Length,
                    ColorType = token.ColorType,
                });
        }

        private void ProcessLineComments()
        {
            PaintDelimitedBlocks(Request.TextSegment);
        }

        private void PaintDelimitedBlocks(string text)
        {
            int cursor = 0;
            while (cursor < text.Length)
                cursor = PaintNextComment(text, cursor);
        }

        private int PaintNextComment(string text, int cursor)
        {
            int start = text.IndexOf(DelimiterLeft, cursor);
            // With no further "//", the rest is plain text, and returning the text length ends the
            // loop in PaintDelimitedBlocks.
            if (start == -1) return text.Length;

            int end = text.IndexOf(DelimiterRight, start);
            // A comment on the last line, with no newline after it, runs to the final character.
            if (end == -1) end = text.Length - 1;

            // The span includes the newline itself: for "a // b\nc", start is 2, end is 6 and
            // Length is 5.
            _comments.Enqueue(new Highlight
            {
                Start = start,
                Length = (end - start) + 1,
                ColorType = TokenColorType.Comments
            });
            // Resuming at the newline always moves forward, because it lies at least two
            // characters past the "//". When end is the last index, the next search cannot find
            // "//" and returns the text length.
            return end;
        }

        private void CollectTags()
        {
            var tags = Response.Tags;
            // Two-way merge: the span with the smaller start goes first, and on equal starts the
            // keyword goes first.
            while (_comments.Count > 0 && _keywords.Count > 0)
            {
                var comm = _comments.Peek();
                var tok = _keywords.Peek();
                if (comm.Start < tok.Start)
                    tags.Add(_comments.Dequeue());
                else
                    tags.Add(_keywords.Dequeue());
            }
            // Once either queue is empty, the other's remainder is appended in its own order.
            DequeueRemaining(_comments);
            DequeueRemaining(_keywords);
        }

        private void DequeueRemaining(Queue<Highlight> queue)
        {
            var tags = Response.Tags;
            while (queue.Count > 0)
                tags.Add(queue.Dequeue());
        }
        #endregion

        #region Nested Classes

        public sealed class RequestInfo
        {
            public string TextSegment { get; set; }
            public int SegmentOffset { get; set; }
        }

        public sealed class ResponseInfo : IResponse
        {
            public List<Highlight> Tags { get; private set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }

            public ResponseInfo()
            {
                Tags = new List<Highlight>();
            }
        }

        public sealed class Highlight
        {
            public int Start { get; set; }
            public int Length { get; set; }
            public TokenColorType ColorType { get; set; }
        }
        #endregion
    }
}
