/*
 * Parses a comma-separated list of "name = expression" pairs into one FieldValues, reading from
 * the shared TokenReader. For "a = 1, b = x", two FieldAssignmentValue entries are added in order.
 * Parsing stops at the first error, or at the first token after a pair that is not a comma.
 */
using System.Runtime.CompilerServices;

using Velvizo.Execution.Lexing;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.Execution.SyntaxTree.Statements;


namespace Velvizo.Execution.Parsing
{
	internal sealed class FieldValuesParser
	{

		private readonly TokenReader _reader;


		[MethodImpl(MethodImplOptions.NoInlining)]
		public FieldValuesParser(TokenReader reader)
		{
			_reader = reader;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FieldValues Match(ref bool error)
		{
			var fieldValues = new FieldValues();

			ParseFieldValue(ref error, fieldValues);

			while (!error && _reader.GetToken(0).TokenType == TokenTypes.TokenComma)
			{
				_reader.Advance();
				ParseFieldValue(ref error, fieldValues);
			}

			// A FieldValues object is returned even on error, possibly with no entries, so callers
			// must check the flag.
			return fieldValues;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseFieldValue(ref bool error, FieldValues values)
		{
			// This token is read before ParseType checks the name, so it marks where the pair
			// starts.
			var firstToken = _reader.GetToken(0);

			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenOperandIdentifier, "Field name expected", out string nameToken);
			ParseTools.ParseType(_reader, ref error, TokenTypes.TokenAssign, "Assignment expected");

			ParseTools.ParseExpression(_reader, ref error, out IExpression expression);

			// A pair whose name, '=' or expression failed is not added, while earlier pairs are
			// kept.
			if (!error)
			{
				values.Values.Add(new FieldAssignmentValue
				{
					FirstToken = firstToken,
					FieldName = nameToken,
					Value = expression
				});
			}
		}


	}

}
