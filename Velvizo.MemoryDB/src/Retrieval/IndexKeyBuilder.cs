/*
 * Builds the lower and upper search keys for an index range scan from the conditions in a cursor's
 * base view. For each index position in order, it picks the value of the strongest condition on
 * that position's field that bounds the requested side. The key stops at the first position with
 * no usable condition, so it is a prefix of the index positions and may be empty.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Retrieval;

sealed class IndexKeyBuilder {

    IIndexSpecs IndexSpecs { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    CursorSpecs CursorSpecs { [MethodImpl(MethodImplOptions.NoInlining)] get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IndexKeyBuilder(IIndexSpecs indexSpecs, CursorSpecs cursorSpecs)
    {
        IndexSpecs = indexSpecs;
        CursorSpecs = cursorSpecs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DataIndexKey BuildLower()
    {
        return Build(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DataIndexKey BuildUpper()
    {
        return Build(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    DataIndexKey Build(bool upperBound)
    {
        // Positions are taken in index order, and the loop breaks at the first one without a
        // bound. Example: an index on (A, B) with A = 1 and B > 5 gives lower key [1, 5] and upper
        // key [1], because B > 5 bounds only the lower side of an ascending position.
        int count = IndexSpecs.Positions.Count;
        var values = new List<Cell>();
        for (int i = 0; i < count; i++)
        {
            Cell valuePosition = GetValuePosition(i, upperBound);
            if (valuePosition != null)
            {
                values.Add(valuePosition);
            }
            else break;
        }
        return new DataIndexKey(values.ToArray());
    }

    /// <summary>
    /// Returns the value of the best qualifying condition for one position, or null when none
    /// qualifies. An Equal condition returns at once. Otherwise an inclusive operator outranks a
    /// strict one, and among equal ranks the first condition seen wins. Example: B &gt; 5 then B
    /// &gt;= 3 gives lower bound 3, chosen by rank and not by value.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    Cell GetValuePosition(int index, bool upperBound)
    {
        int position = 0;
        Cell cell = null;
        IIndexPositionSpecs indexPosition = IndexSpecs.Positions[index];
        foreach (CursorCondition condition in CursorSpecs.BaseView.Conditions)
        {
            if (ConditionBoundsSearch(indexPosition, condition, upperBound))
            {
                int cope = GetOperatorPriority(condition.Operator);
                if (cope == 3) return condition.Value;
                if (cope > position)
                {
                    position = cope;
                    cell = condition.Value;
                }
            }
        }
        return cell;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ConditionBoundsSearch(IIndexPositionSpecs position, CursorCondition condition, bool upperBound)
    {
        if (condition.FieldId != position.FieldId)
        {
            return false;
        }
        if (condition.Operator == CursorConditionOperator.Equal)
        {
            return true;
        }
        // For an ascending position the upper key takes < and <= conditions and the lower key
        // takes > and >=. A descending position swaps the two sets.
        if (upperBound)
        {
            return position.Descending
                ? ConditionIsHigher(condition)
                : ConditionIsLower(condition);
        }
        return position.Descending
            ? ConditionIsLower(condition)
            : ConditionIsHigher(condition);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ConditionIsLower(CursorCondition condition)
    {
        return condition.Operator == CursorConditionOperator.LowerOrEqual ||
            condition.Operator == CursorConditionOperator.Lower;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool ConditionIsHigher(CursorCondition condition)
    {
        return condition.Operator == CursorConditionOperator.EqualOrHigher ||
            condition.Operator == CursorConditionOperator.Higher;
    }

    /// <summary>
    /// Ranks operators for GetValuePosition: strict operators 1, inclusive operators 2, and
    /// equality 3. Any other operator goes through Cell.CheckExpectedValue against Equal before it
    /// is ranked 3.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    int GetOperatorPriority(CursorConditionOperator oper)
    {
        switch (oper)
        {
            case CursorConditionOperator.Lower:
            case CursorConditionOperator.Higher:
                return 1;
            case CursorConditionOperator.LowerOrEqual:
            case CursorConditionOperator.EqualOrHigher:
                return 2;
            default:
                Cell.CheckExpectedValue(CursorConditionOperator.Equal, oper);
                return 3;
        }
    }
}
