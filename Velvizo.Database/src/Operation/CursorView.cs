using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Operation
{
    /// <summary>
    /// Describes the data to be retrieved based on a table foreign key, and
    /// all the records of the tables it depends on.
    /// </summary>
    public sealed class CursorView
    {
        #region Public properties

        /// <summary>
        /// Get :- The alias given to the table associated with this model.
        /// Set :- Sets the alias given to the table associated with this model.
        /// </summary>
        public string ViewName { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Get :- A collection of the fields that make part of the data model.
        /// </summary>
        public HashSet<int> Fields { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Get :- A collection of the foreign keys of the table that make part of the data model.
        /// </summary>
        /// <remarks>
        /// The `Key` points to a foreign key table Id on its context.
        /// The `Value` is the data model of the records pointed to by the foreign key.
        /// </remarks>
        public Dictionary<int, CursorView> ForeignKeys { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// Conditions are kept in the order they were added, and duplicates are allowed.
        /// </summary>
        public List<CursorCondition> Conditions { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        #endregion
        #region Public methods

        /// <summary>
        /// Adds a condition to be evaluated on the data model.
        /// </summary>
        /// <param name="fieldId">Field to evaluate.</param>
        /// <param name="oper">Operation to evaluate to determine if data should 
        /// be returned.</param>
        /// <param name="value">Value to exclusively request.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCondition(int fieldId, CursorConditionOperator oper, Cell value)
        {
            Conditions.Add(new CursorCondition { FieldId = fieldId, Operator = oper, Value = value });
        }

        /// <summary>
        /// Adds a foreign key view to the data model.
        /// </summary>
        /// <param name="tableAlias">Some alias for the table</param>
        /// <param name="fkId">Id of the foreign key to retrieve data from.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CursorView AddForeignKey(string tableAlias, int fkId)
        {
            // The new child view is returned so the caller can go on to fill its fields,
            // conditions and nested joins.
            CursorView cursorView = new CursorView { ViewName = tableAlias };
            // Dictionary.Add throws if the same foreign key Id is added twice to this view.
            ForeignKeys.Add(fkId, cursorView);
            return cursorView;
        }

        /// <summary>
        /// Adds a field to the data model.
        /// </summary>
        /// <param name="fieldId">Id of the field to add to the collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddField(int fieldId)
        {
            Fields.Add(fieldId);
        }

        /// <summary>
        /// Adds a range of fields to the data model.
        /// </summary>
        /// <param name="fieldStart">Start field Id of the range being added.</param>
        /// <param name="fieldEnd">End field Id of the range being added.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFieldRange(int fieldStart, int fieldEnd)
        {
            // Both ends are inclusive, and a start greater than the end adds nothing. An end of
            // int.MaxValue would make i overflow and the loop never end.
            for (int i = fieldStart; i <= fieldEnd; i++)
                Fields.Add(i);
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new instance of the `CursorView` class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CursorView()
        {
            // All three collections are created here, and their setters are private, so they are
            // never null.
            Fields = new HashSet<int>();
            ForeignKeys = new Dictionary<int, CursorView>();
            Conditions = new List<CursorCondition>();
        }
        #endregion
    }
}
