/*
 * Classifies the text just before a caret position in script source. The constructor finds the
 * start of the current line and builds the current segment: the text since the last ';', '{' or
 * '}', with runs of whitespace collapsed and the ends trimmed. GetCurrentSectionType applies
 * checks in a fixed order. A comment or open string on the current line gives FreeText. A segment
 * starting with '&' gives EventElement or EventName. A declaration-like prefix gives FreeText.
 * Anything else is Regular.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace Velvizo.Execution.Services
{
	public sealed class FreeTextDetector
	{
		private readonly string _source;
		private readonly int _lastCharIndex;
		private int _lineStart;
		private string _segment;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FreeTextDetector(string source, int position)
		{
			_source = source;
			// position is a caret index, so the scans cover characters up to position - 1.
			_lastCharIndex = position - 1;

			PrepareCurrentSection();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PrepareCurrentSection()
		{
			// The line start and segment must be set here before any check runs, because every
			// check reads them.
			_lineStart = GetFirstCharInLine();
			_segment = CurrentSegment();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TextSectionType GetCurrentSectionType()
		{
			if (WithinStringLiteralOrComment())
			{
				return TextSectionType.FreeText;
			}
			else if (IsEventSection(out var type))
			{
				return type;
			}
			else if (WithinFreeTextSyntax())
			{
				return TextSectionType.FreeText;
			}
			else
			{
				return TextSectionType.Regular;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetFirstCharInLine()
		{
			// The index found is the newline itself, not the character after it. That character is
			// neither '/' nor '"', so it does not change the string and comment scan. With no
			// newline the scan starts at 0.
			var lineStart = _source.LastIndexOf('\n', _lastCharIndex);

			return lineStart == -1 ? 0 : lineStart;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool WithinStringLiteralOrComment()
		{
			bool previousSlash = false;
			bool withinStringLiteral = false;

			// Because the slash test runs before the quote test, "//" returns true even inside a
			// string. Both cases are FreeText, so the result is the same.
			for (int i = _lineStart; i <= _lastCharIndex; i++)
			{
				var c = _source[i];

				if (c == '/')
				{
					if (previousSlash)
					{
						return true;
					}
					else
					{
						previousSlash = true;

						continue;
					}
				}
				else
				{
					previousSlash = false;
				}

				if (c == '"')
				{
					// Nested should not happen.
					withinStringLiteral = !withinStringLiteral;
				}
			}

			// An odd quote count means the caret sits in an unclosed literal, e.g. x = "ab gives
			// true and x = "ab" gives false.
			return withinStringLiteral;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool WithinFreeTextSyntax()
		{
			// The checks short-circuit, so the first matching prefix decides.
			return
				IsVarSegment() ||
				IsConstantIdentifier() ||
				IsFunctionDeclaration() ||
				IsProcedureDeclaration() ||
				IsForeachIdentifier() ||
				IsParametersDeclaration() ||
				IsEventParameters();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string CurrentSegment()
		{
			var segmentStart = CurrentSegmentStart();
			// The segment runs from just after the marker through the last character, inclusive.
			// For "a; var x" with the caret at the end it is " var x" before simplifying.
			var segment = _source.Substring(segmentStart, _lastCharIndex - segmentStart + 1);

			return SimplifySegment(segment);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string SimplifySegment(string segment)
		{
			var sb = new StringBuilder();
			// Only the first character of a whitespace run is kept, and Trim then removes the
			// ends. For example, "  var   x " becomes "var x", which the prefix tests compare
			// against strings with single spaces.
			bool previousCharIsSpace = false;

			for (int i = 0; i < segment.Length; i++)
			{
				char c = segment[i];

				if (IsSpaceEquivalentChar(c))
				{
					if (!previousCharIsSpace)
					{
						previousCharIsSpace = true;

						sb.Append(c);
					}
				}
				else
				{
					previousCharIsSpace = false;

					sb.Append(c);
				}
			}

			return sb.ToString().Trim();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsSpaceEquivalentChar(char c)
		{
			switch (c)
			{
				case ' ':
				case '\t':
				case '\n':
				case '\r': return true;
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int CurrentSegmentStart()
		{
			// The scan starts one before the last character and stops above index 0. It returns 0
			// when indices 1 to _lastCharIndex - 1 hold no marker.
			for (int i = _lastCharIndex - 1; i > 0; i--)
			{
				char c = _source[i];

				if (IsMarkerCharacter(c))
				{
					return i + 1;
				}
			}

			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsMarkerCharacter(char c)
		{
			switch (c)
			{
				case ';':
				case '{':
				case '}': return true;
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsVarSegment()
		{
			return _segment.StartsWith("var ");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsConstantIdentifier()
		{
			// A const segment counts only before its '=' is typed, e.g. "const X" but not "const X
			// = 1".
			return _segment.StartsWith("const ") && _segment.IndexOf('=') == -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsFunctionDeclaration()
		{
			return _segment.StartsWith("function ") || _segment.StartsWith("void function ");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsProcedureDeclaration()
		{
			return _segment.StartsWith("procedure ") || _segment.StartsWith("async procedure ");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsForeachIdentifier()
		{
			// A foreach segment counts only until " in " appears, e.g. "foreach item" but not
			// "foreach item in list".
			return _segment.StartsWith("foreach ") && _segment.IndexOf(" in ") == -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsParametersDeclaration()
		{
			return _segment.StartsWith("?");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsEventParameters()
		{
			return _segment.StartsWith("&") && _segment.IndexOf('(') > 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsEventSection(out TextSectionType type)
		{
			// "&btn" gives EventElement, and any '.' as in "&btn.Cl" gives EventName.
			if (_segment.StartsWith("&"))
			{
				if (_segment.IndexOf('.') == -1)
				{
					type = TextSectionType.EventElement;
				}
				else
				{
					type = TextSectionType.EventName;
				}

				return true;
			}

			type = TextSectionType.Regular;
			return false;
		}

	}
}
