using System.Runtime.CompilerServices;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Structure
{
    /// <summary>
    /// Describes a condition to use when retrieving table data.
    /// </summary>
    public sealed class WhereConditionSpecs
    {
        #region Public properties

        /// <summary>
        /// Get :- The field Id evaluated in this condition.
        /// Set :- Sets the field Id evaluated in this condition.
        /// </summary>
        public int FieldId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The type of comparison used when evaluating the condition.
        /// Set :- Sets the type of comparison used when evaluation the condition.
        /// </summary>
        public CursorConditionOperator Operator { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The value to use on the right side of the comparison when evaluating
        /// the condition.
        /// Set :- Sets the value to use on the right side of the comparison when evaluating
        /// the condition.
        /// </summary>
        public Cell Value { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Checks if the condition evaluates a `null` condition.
        /// </summary>
        public bool IsNullCondition { [MethodImpl(MethodImplOptions.NoInlining)]get { return Operator == CursorConditionOperator.Equal && (Value == null || Value.Type == CellDataTypeEnum.DataTypeNone); } }
        #endregion
    }
}
