using Velvizo.Extensibility.Operation;

namespace Velvizo.MemoryDB.Retrieval
{
	/// <summary>
	/// Represents a row selected from the data storage system.
	/// </summary>
	/// <remarks>
	/// CursorRow objects are typically built starting from a sample. A CursorRowBuilder is used to prepare a dynamically
	/// generated row, with all the fields required for the query execution. This includes eager retrieval of relationships
	/// specified by all inner joins.
	/// </remarks>
	internal sealed class CursorRow
	{
		// The values held by this row, by column position.
		private readonly Cell[] _values;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="count">Number of columns available in this row</param>
		public CursorRow(int count)
		{
			// Columns not filled when a row is built stay null, as happens for columns of an
			// unresolved foreign key.
			_values = new Cell[count];
		}

		/// <summary>
		/// Returns the value at a numeric position.
		/// </summary>
		/// <param name="column">The position at which this object should be retrieved</param>
		/// <returns>A Cell value selected</returns>
		public Cell GetValue(int column)
		{
			// The column must be within the count given to the constructor, or the array access
			// throws.
			return _values[column];
		}

		/// <summary>
		/// Sets the value at a specific position.
		/// </summary>
		/// <param name="column">The position at which this object should be located</param>
		/// <param name="value">The Cell value to include in the object</param>
		public void SetValue(int column, Cell value)
		{
			_values[column] = value;
		}
	}
}
