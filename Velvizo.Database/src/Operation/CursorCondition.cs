using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Operation
{
    /// <summary>
    /// Describes a condition to be used when filtering the result set.
    /// </summary>
    public sealed class CursorCondition
    {
        #region Public properties

        /// <summary>
        /// Get :- The identification of the field to be considered on this condition.
        /// Set :- Sets the identification of the field to be considered on this condition.
        /// </summary>
        /// <seealso cref="CursorSpecs.BaseView"/>
        /// <seealso cref="CursorView.Fields"/>
        public int FieldId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The comparison operation used by this condition.
        /// Set :- Sets the comparison operation used by this condition.
        /// </summary>
        public CursorConditionOperator Operator { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        /// <summary>
        /// The value on the right side of the comparison; it may be null.
        /// </summary>
        public Cell Value { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new instance of the `CursorCondition` class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CursorCondition()
        {
        }
        #endregion
    }
}
