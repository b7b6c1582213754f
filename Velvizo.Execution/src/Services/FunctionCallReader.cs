/*
 * Finds the innermost unclosed call or indexer around a caret by scanning backward. A ';', '{' or
 * '}' met first ends the search with false. Commas at bracket depth 0 split the arguments. When
 * the unmatched '(' or '[' is reached, the name before it is read, and the parameter texts are
 * returned in source order with the 1-based index of the argument under the caret.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Structure;

namespace Velvizo.Execution.Services
{
	public sealed class FunctionCallReader
	{
		private readonly string _source;
		private readonly int _position;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FunctionCallReader(string source, int position)
		{
			_source = source;
			_position = position;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Parse(out Result result)
		{
			var parameters = new List<string>();
			// Exclusive end of the argument text being collected; it starts at the caret and moves
			// to each depth-0 comma.
			int parameterEnd = _position;
			int parenthesesDepth = 0;
			int currentParameterIndex = 0;

			// For "f(a, g(b), c" with the caret at the end, the result is Identifier "f",
			// CurrentParameter 3 and ParameterTexts ["a", "g(b)", "c"]. The comma inside g(b) is
			// skipped because depth is 1 there.
			for (int i = _position - 1; i >= 0; i--)
			{
				var c = _source[i];

				switch (c)
				{
					case '{':
					case '}':
					case ';':
					{
						result = null;

						return false;
					}
				}

				if (c == ',')
				{
					if (parenthesesDepth == 0)
					{
						currentParameterIndex++;

						parameterEnd = PushParameter(parameters, i, parameterEnd);
					}
				}
				else if (c == ')' || c == ']')
				{
					// Parentheses and square brackets share one depth counter.
					parenthesesDepth++;
				}
				else if (c == '(' || c == '[')
				{
					parenthesesDepth--;

					// Below zero, this bracket has no closing match before the caret, so it opens
					// the list that contains the caret.
					if (parenthesesDepth < 0)
					{
						PushParameter(parameters, i, parameterEnd);

						var identifierStartIndex = GetStartIdentifier(i);

						result = new Result
						{
							IdentifierStartIndex = identifierStartIndex,
							Identifier = _source.Substring(identifierStartIndex, i - identifierStartIndex),
							CurrentParameter = currentParameterIndex + 1,
							ParameterTexts = parameters
						};

						return true;
					}
				}
			}

			result = null;

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int PushParameter(List<string> parameters, int index, int parameterEnd)
		{
			var parameterStart = index + 1;
			var parameterLength = parameterEnd - parameterStart;
			// Takes the text between the delimiter and the previous end, trimmed.
			var parameterText = _source.Substring(parameterStart, parameterLength).Trim();

			// Inserting at the front restores source order, because arguments are found right to
			// left.
			parameters.Insert(0, parameterText);

			return index;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetStartIdentifier(int positionOpenParenthesis)
		{
			// Walks back over letters, digits, '$' and '.', so a dotted name such as obj.run is
			// taken whole. Reaching the start of the source returns 0.
			for (int i = positionOpenParenthesis - 1; i >= 0; i--)
			{
				char c = _source[i];

				if (!IsIdentifierChar(c))
				{
					return i + 1;
				}
			}

			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsIdentifierChar(char c)
		{
			return Identifiers.IsLetter(c) ||
					 Identifiers.IsDigit(c) ||
					 c == '$' ||
					 c == '.';
		}

		/// <summary>
		/// IdentifierStartIndex indexes into the source, and CurrentParameter is 1-based.
		/// </summary>
		public sealed class Result
		{
			public string Identifier { get; set; }
			public int CurrentParameter { get; set; }
			public int IdentifierStartIndex { get; set; }
			public List<string> ParameterTexts { get; set; }
		}

	}
}
