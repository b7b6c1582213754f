using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;

namespace Velvizo.MemoryDB.Retrieval
{
	/// <summary>
	/// Extensions to the CursorCondition class, specific to the MemoryDB framework.
	/// </summary>
	internal static class CursorConditionExtensions
	{
		/// <summary>
		/// Evaluates a record against this condition, and indicates if this record matches it.
		/// </summary>
		/// <param name="condition">The condition to evaluate</param>
		/// <param name="record">The record to evaluate</param>
		/// <returns>True, if the record matches the condition. False, if it does not.</returns>
		public static bool MatchesRecord(this CursorCondition condition, Storage.DataRecord record)
		{
			// Get the value from the record.
			var value = record.GetFieldValue(condition.FieldId);

			// The comparisons use the operators defined on Cell, so their handling of nulls and
			// mixed types follows that type.
			switch (condition.Operator)
			{
				case CursorConditionOperator.Different: return value != condition.Value;
				case CursorConditionOperator.Equal: return value == condition.Value;
				case CursorConditionOperator.EqualOrHigher: return value >= condition.Value;
				case CursorConditionOperator.Higher: return value > condition.Value;
				case CursorConditionOperator.Lower: return value < condition.Value;
				case CursorConditionOperator.LowerOrEqual: return value <= condition.Value;
				// The only remaining operator is LIKE.
				default:
					// Any operator not listed above must be Like; the check runs before the string
					// casts below.
					Cell.CheckExpectedValue(CursorConditionOperator.Like, condition.Operator);
					// Both sides are cast to string, so this branch expects text values for the
					// field and the condition.
					return LikeComparison((string)value, (string)condition.Value);
			}
		}

		/// <summary>
		/// Evaluates a LIKE style comparison.
		/// </summary>
		public static bool LikeComparison(string value, string criteria)
		{
			// A null or empty criteria matches anything, '%' also matches anything.
			if (string.IsNullOrEmpty(criteria) || criteria == "%" || criteria == "$") return true;

			// A null or empty value doesn't match anything else
			if (string.IsNullOrEmpty(value)) return false;

			// Determine what sort of comparison we need to do and prepare the comparison string
			bool startswith = criteria.StartsWith("%");
			// A criteria of "%" alone returned early above, so a pattern that both starts and ends
			// with '%' here is at least two characters long.
			bool endswith = criteria.EndsWith("%");

			if (startswith && endswith)
			{
				// For "%ab%" the seek text is "ab"; for "%%" it is empty, which Contains always
				// matches.
				string seek = criteria.Substring(1, criteria.Length - 2);
				return value.Contains(seek);
			}
			else if (startswith)
			{
				// For "%ab" the seek text is "ab", matched at the end of the value.
				string seek = criteria.Substring(1);
				return value.EndsWith(seek);
			}
			else if (endswith)
			{
				// For "ab%" the seek text is "ab", matched at the start of the value.
				string seek = criteria.Substring(0, criteria.Length - 1);
				return value.StartsWith(seek);
			}
			else
			{
				// A '%' inside the pattern is not treated as a wildcard; without one at either end
				// only an exact, case-sensitive match succeeds.
				return value == criteria;

			}
		}
	}
}
