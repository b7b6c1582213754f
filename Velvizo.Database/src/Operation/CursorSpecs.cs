using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Operation
{
    /// <summary>
    /// Defines how to fetch data from a row-set stream.
    /// </summary>
    public sealed class CursorSpecs
    {
        #region Public properties

        /// <summary>
        /// Get :- The identification of the index to use when retrieving data.
        /// Set :- Sets the identification of the index to use when retrieving data.
        /// </summary>
        /// <remarks>
        /// A value of zero means that no index will be used and the data will be 
        /// retrieved in natural order.
        /// </remarks>
        public int IndexId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The database table Id containing the information.
        /// Set :- Sets the database table Id containing the information.
        /// </summary>
        public long TableId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The data model evaluated in the current working context.
        /// Set :- Sets the data model evaluated in the current working context.
        /// </summary>
        public CursorView BaseView { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- The offset to use to retrieve initial lines.
        /// Set :- Sets the offset to use to retrieve initial lines.
        /// </summary>
        public int Offset { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- How many lines to retrieve from the row-set resultset.
        /// Set :- Sets how many lines to retrieve from the row-set resultset.
        /// </summary>
        public int Limit { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new instance of the `CursorSpecs` class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CursorSpecs()
        {
            // Every cursor starts with a root view named "BASE", so the field and condition
            // helpers below never meet a null BaseView unless BaseView is later set to null.
            BaseView = new CursorView { ViewName = "BASE" };
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Adds a field id to the data model.
        /// </summary>
        /// <param name="fieldId">Id of the field to add to the collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddField(int fieldId)
        {
            // Fields is a set, so adding an Id that is already present changes nothing.
            BaseView.Fields.Add(fieldId);
        }

        /// <summary>
        /// Adds a range of fields to the data model.
        /// </summary>
        /// <param name="fieldStart">Start field Id of the range being added.</param>
        /// <param name="fieldEnd">End field Id of the range being added.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFieldRange(int fieldStart, int fieldEnd)
        {
            // Both ends are inclusive, so a start of 3 and an end of 5 adds fields 3, 4 and 5.
            BaseView.AddFieldRange(fieldStart, fieldEnd);
        }

        /// <summary>
        /// Adds a condition to the data model.
        /// </summary>
        /// <param name="fieldId">Field to evaluate.</param>
        /// <param name="operation">Operation to evaluate to determine if data should 
        /// be returned.</param>
        /// <param name="value">Value to exclusively request.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCondition(int fieldId, CursorConditionOperator operation, Cell value)
        {
            // Conditions are always attached to the root view; to filter a joined view, call
            // AddCondition on that view itself.
            BaseView.AddCondition(fieldId, operation, value);
        }

        /// <summary>
        /// Adds an equality condition to the data model.
        /// </summary>
        /// <param name="fieldId">Field to evaluate.</param>
        /// <param name="value">Value to exclusively request.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddEqualCondition(int fieldId, Cell value)
        {
            AddCondition(fieldId, CursorConditionOperator.Equal, value);
        }
        #endregion
    }
}
