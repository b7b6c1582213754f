using System.Collections.Generic;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Storage;

namespace Velvizo.MemoryDB.Retrieval
{
	/// <summary>
	/// Object responsible for preparing CursorRow objects from a combination of sources. This object should be primed first
	/// against the cursor specifications, and afterwards it can be used to generate (by the users) different source rows that
	/// can be accessed by name.
	/// </summary>
	internal sealed class CursorRowBuilder
	{
		// Fields
		private readonly DataStorage _storage;
		private readonly CursorSpecs _cursorSpecs;
		private readonly IDatabaseSpecs _dbSpecs;
		private readonly Dictionary<string, int> _ordinals;

		/// <summary>
		/// Constructor.
		/// </summary>
		public CursorRowBuilder(DataStorage storage, CursorSpecs cursorSpecs, IDatabaseSpecs dbSpecs)
		{
			_storage = storage;
			_cursorSpecs = cursorSpecs;
			_dbSpecs = dbSpecs;
			// Ordinals are fixed here in the same depth-first order BuildRow fills columns, so the
			// two walks must stay in step.
			_ordinals = BuildOrdinalMap();
		}

		/// <summary>
		/// Builds an hash table where ordinals can be taken by supplying the fully-qualified name.
		/// </summary>
		/// <returns>The map of column names to ordinals</returns>
		private Dictionary<string, int> BuildOrdinalMap()
		{
			// Create the map.
			var map = new Dictionary<string, int>();

			// Crawl across the whole series of columns this object can support.
			AddColumns(_cursorSpecs.BaseView, map);
			return map;
		}

		/// <summary>
		/// Adds columns to the ordinals table.
		/// </summary>
		/// <param name="view">The view whose columns are added</param>
		/// <param name="map">The map of column names to ordinals</param>
		private void AddColumns(CursorView view, Dictionary<string, int> map)
		{
			// Map simple columns
			foreach (var field in view.Fields)
			{
				// Names are qualified by view, so equal field ids in different views do not
				// collide; a repeated name would make Add throw.
				string fqName = view.ViewName + "_" + field.ToString(System.Globalization.CultureInfo.InvariantCulture);
				// Each new name takes the current count as its ordinal, so ordinals run from zero
				// with no gaps.
				map.Add(fqName, map.Count);
			}

			// Recurse child views
			foreach (var child in view.ForeignKeys.Values)
			{
				AddColumns(child, map);
			}
		}

		/// <summary>
		/// Builds a single row from the sources provided.
		/// </summary>
		/// <returns>The row built</returns>
		public CursorRow BuildRow(DataRecord baseRecord)
		{
			// Track column number dynamically
			CursorRow row = new CursorRow(_ordinals.Count);
			// This counter is shared through the recursion so nested views continue where their
			// parent stopped.
			int lastCol = 0;

			// Resolve base table fields
			AddFields(row, baseRecord, _cursorSpecs.TableId, _cursorSpecs.BaseView, ref lastCol);
			return row;
		}

		/// <summary>
		/// Add values to the row, from a specific datarecord.
		/// </summary>
		/// <param name="row">The row being built</param>
		/// <param name="record">The record the values are taken from</param>
		/// <param name="tableId">The table of the record</param>
		/// <param name="view">The view describing the columns</param>
		/// <param name="lastCol">The next column to fill</param>
		private void AddFields(CursorRow row, DataRecord record, long tableId, CursorView view, ref int lastCol)
		{
			// Add the base columns to this row.
			foreach (var field in view.Fields)
			{
				Cell value = record.GetFieldValue(field);
				row.SetValue(lastCol, value);
				// The column advances for every field, even when its value is null, to keep
				// ordinals aligned.
				lastCol++;
			}
			// Obtain the specifications for the table for this record.
			var tableSpecs = _dbSpecs.Tables[tableId];
			// Resolve foreign key relationships
			foreach (var kvp in view.ForeignKeys)
			{
				int fkId = kvp.Key;
				var fkSpecs = tableSpecs.ForeignKeys[fkId];
				DataIndexKey fkValue = record.GetForeignKeyValue(fkSpecs);
				DataRecord refRecord;
				// A null foreign key or a missing target record leaves the child columns empty
				// instead of ending the row.
				if (!fkValue.IsNull() && _storage.GetTable(fkSpecs.TableTo).TryGetRecord(fkValue, out refRecord))
				{
					AddFields(row, refRecord, fkSpecs.TableTo, kvp.Value, ref lastCol);
				}
				else
				{
					// If the foreign key is unassigned, simply skip each column in the child and its nested views, and continue. NULL conditions may still select the entries.
					SkipFields(CountFields(kvp.Value), ref lastCol);
				}
			}
		}

		/// <summary>
		/// Counts the columns of a view, including those of its nested views.
		/// </summary>
		/// <param name="view">The view to count</param>
		/// <returns>The number of columns</returns>
		private int CountFields(CursorView view)
		{
			int count = view.Fields.Count;
			// The recursion matches AddColumns, so skipped and mapped column counts agree.
			foreach (var child in view.ForeignKeys.Values) { count += CountFields(child); }
			return count;
		}

		/// <summary>
		/// Skips columns in the row.
		/// </summary>
		/// <param name="count">The number of columns to skip</param>
		/// <param name="lastCol">The next column to fill</param>
		private void SkipFields(int count, ref int lastCol)
		{
			// Simply take the skip in place.
			lastCol += count;
		}

		/// <summary>
		/// Gets the ordinal for a specific fully-qualified column name.
		/// </summary>
		/// <param name="name">The fully-qualified column name</param>
		/// <returns>The ordinal of the column</returns>
		public int GetOrdinal(string name)
		{
			// An unknown name throws KeyNotFoundException from the dictionary.
			return _ordinals[name];
		}
	}
}
