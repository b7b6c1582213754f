using System.Collections.Generic;
using Velvizo.Database.Operation;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Adapter;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Retrieval
{
	/// <summary>
	/// Implements a phase of the query equation to retrieve the initial set of records to process.
	/// </summary>
	/// <remarks>
	/// The whole mechanism conceals inplicit complexity in parse ordering, as the indexes not associated with the
	/// corresponding columns required to filter the querying process, directly define the size of the set being retrieved and
	/// sorted.
	/// </remarks>
	internal sealed class CursorIteratorBuilder
	{
		/// <summary>
		/// The parent connection object.
		/// </summary>
		public MemConnection Parent { get; }

		/// <summary>
		/// The associated specifications for the cursor.
		/// </summary>
		public CursorSpecs Specs { get; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">The parent connection object</param>
		/// <param name="specs">The specifications for the cursor</param>
		public CursorIteratorBuilder(MemConnection parent, CursorSpecs specs)
		{
			Parent = parent;
			Specs = specs;
		}

		/// <summary>
		/// Builds the indexing based in the database specifications.
		/// </summary>
		/// <returns>An enumerable object associated with this condition.</returns>
		public IEnumerator<DataRecord> Build()
		{
			// Extract the associated index from the specifications.
			var index = GetIndex();
			// The exact path is taken only when every position of a unique index has an Equal
			// condition; any other case falls back to a range scan.
			if (BuildExactIndexKey(index, out var key))
			{
				// Build an indexed parser.
				return IndexKeysAssignedIterator(index, key);
			}
			else
			{
				// Obtain the value ranges as specified in the index definition, and return an enumerator for such range.
				return UnassignedValuesIterator(index);
			}
		}

		/// <summary>
		/// Obtains the associated index from the specifications of the cursor, within the context of the current database
		/// specifications loaded in memory.
		/// </summary>
		/// <returns>The index representation mirrored in memory.</returns>
		private DataIndex GetIndex()
		{
			// An IndexId of zero selects the table's primary key instead of a secondary index.
			DataTable table = Parent.Storage.GetTable(Specs.TableId);
			if (Specs.IndexId == 0) { return table.Records.PrimaryKey; }
			else { return table.Indexes.GetIndex(Specs.IndexId); }
		}

		/// <summary>
		/// Determine if all the cursor conditions are of exact match to the indexed keys of the assigned index.
		/// </summary>
		/// <param name="index">The index to evaluate</param>
		/// <param name="key">The exact key built, if any</param>
		/// <returns>True, if all index keys are assigned to a specific value. False, if one or more key ranges need to be specified.</returns>
		private bool BuildExactIndexKey(DataIndex index, out DataIndexKey key)
		{
			// Only a unique index can produce an exact key match.
			if (!index.Specs.Unique)
			{
				// A non-unique index may hold several records per key, and the exact path returns
				// only one, so it is not used here.
				key = null; return false;
			}

			// Traverse each of the keys in the index object.
			var positions = index.Specs.Positions.Count;
			Cell[] values = new Cell[positions];
			for (int position = 0; position < positions; position++)
			{
				// The loop stops at the first position without an Equal condition, since a partial
				// key cannot be an exact match.
				if (BuildExactIndexKey(index, position, out var value)) { values[position] = value; }
				else { key = null; return false; }
			}
			// Key values are placed in index position order, not in the order the conditions were
			// given.
			key = new DataIndexKey(values);
			return true;
		}

		/// <summary>
		/// Retrieves values for a specific index to build an exact match key.
		/// </summary>
		/// <param name="index">The index to evaluate</param>
		/// <param name="position">The position of the key within the index</param>
		/// <param name="value">The value assigned to the key, if any</param>
		/// <returns>True, if an exact match condition was found for the position. False, if it was not.</returns>
		private bool BuildExactIndexKey(DataIndex index, int position, out Cell value)
		{
			int field = index.Specs.Positions[position].FieldId;

			// Find and loop for the condition, exact match.
			foreach (var condition in Specs.BaseView.Conditions)
			{
				if (condition.FieldId == field && condition.Operator == CursorConditionOperator.Equal)
				{
					// When several Equal conditions name the same field, the first one listed is
					// used.
					value = condition.Value; return true;
				}
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Creates an iterator for enumerating the datasets based on a set of exact values.
		/// </summary>
		/// <param name="index">The index from which this specifications will be evaluated</param>
		/// <param name="key">The specification of the key to look for</param>
		/// <returns>Enumerator of records matching the equal operation</returns>
		private IEnumerator<DataRecord> IndexKeysAssignedIterator(DataIndex index, DataIndexKey key)
		{
			// Look up the record for the key.
			if (index.TryGetFirst(key, out var record))
			{
				// Return the record in the first position.
				yield return record;
			}
		}

		/// <summary>
		/// Creates an iterator for enumerating the dataset based on a range or set of values.
		/// </summary>
		/// <param name="index">The index from which this specification will be evaluated</param>
		/// <returns>Enumerator of records across the entire range</returns>
		private IEnumerator<DataRecord> UnassignedValuesIterator(DataIndex index)
		{
			// Range bounds come from the index specifications and the cursor conditions; a null
			// bound leaves that side of the range open.
			IndexKeyBuilder builder = new IndexKeyBuilder(index.Specs, Specs);
			DataIndexKey start = builder.BuildLower();
			DataIndexKey end = builder.BuildUpper();
			// The range only narrows the candidates; other conditions still have to be checked on
			// each record returned.
			return index.GetRangeRecords(start, end);
		}
	}
}
