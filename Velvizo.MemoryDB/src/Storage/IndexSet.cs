using System.Collections.Generic;
using Velvizo.Database.Structure;

namespace Velvizo.MemoryDB.Storage
{
	/// <summary>
	/// Internal implementation of an index for data storage purposes.
	/// </summary>
	/// <remarks>
	/// This object is a hybrid design to provide the required functionality for all types of CursorView operations. It combines
	/// the properties of a SortedList in one hand, and a lookup table in the other hand. This allows quick access of records by
	/// index key, both by value and line ordinal. It should be noted that the manipulation functions all have polinomial
	/// complexity, and therefore do not scale well over the span of tens of thousands of records per table. Despite this
	/// limitation, it should be noted that this library is not intended to support such use. For storage of high volumes of data,
	/// it is recommended to adopt a database framework with indexed access, which scales to a greater poler.
	/// </remarks>
	internal sealed class IndexSet
	{
		/// <summary>
		/// Instance of sortedlist, to provide index functionality.
		/// </summary>
		private readonly SortedList<DataIndexKey, HashSet<DataRecord>> _list;

		/// <summary>
		/// Instance of a hash table, to provide lookup functionality.
		/// </summary>
		private readonly Dictionary<DataIndexKey, HashSet<DataRecord>> _map;

		/// <summary>
		/// The comparer for the list.
		/// </summary>
		private readonly DataIndexKeyComparer _comparer;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="indexSpecs">The specifications for the index that this object should support.</param>
		public IndexSet(IIndexSpecs indexSpecs)
		{
			// The comparer is stored so the binary searches order keys exactly as the sorted list
			// does; a different comparer would make range bounds disagree with list positions.
			_comparer = new DataIndexKeyComparer(indexSpecs); // Load the comparer before creating the list.
			// The list and the map share each bucket instance, so a record added through either is
			// visible through both.
			_list = new SortedList<DataIndexKey, HashSet<DataRecord>>(_comparer);
			_map = new Dictionary<DataIndexKey, HashSet<DataRecord>>();
		}

		/// <summary>
		/// Adds a record to this index.
		/// </summary>
		/// <param name="key">The already-calculated index key from the record</param>
		/// <param name="record">The already-calculated record from the index key</param>
		public void Add(DataIndexKey key, DataRecord record)
		{
			// Grab a bucket from the current entry.
			HashSet<DataRecord> set = GetBucket(key);
			// A HashSet ignores a second add of the same record, so repeated adds under one key
			// keep one entry.
			set.Add(record);
		}

		/// <summary>
		/// Remove a record of this index.
		/// </summary>
		/// <param name="key">The index key of the record</param>
		/// <param name="record">The record to remove</param>
		/// <returns>True, if the record was removed. False, if it was not found.</returns>
		public bool Remove(DataIndexKey key, DataRecord record)
		{
			// Only the record leaves the bucket; an emptied bucket stays in both the map and the
			// list, so range walks may visit empty buckets and key checks must test the count.
			return _map.TryGetValue(key, out var set) && set.Remove(record);
		}

		/// <summary>
		/// Checks if this index contains a key value.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns>True, if the key is stored. False, if it is not.</returns>
		public bool ContainsIndexKey(DataIndexKey key)
		{
			// An emptied bucket still leaves its key in the map, so presence alone does not mean
			// the key holds records.
			return _map.TryGetValue(key, out var set) && (set.Count > 0);
		}

		/// <summary>
		/// Gets all the keys between the specified values [both inclusive].
		/// </summary>
		/// <param name="start">The first element in the equation</param>
		/// <param name="end">The last element in the equation</param>
		/// <returns>Enumerator of the records found in the range</returns>
		public IEnumerator<DataRecord> GetRangeRecords(DataIndexKey start, DataIndexKey end)
		{
			// With no keys the searches would return positions into an empty list, so an empty
			// index ends here.
			if (_list.Count == 0) { yield break; } // Just return.

			// Locate starting point at the list.
			int left = FindLowerBound(start);
			// Both bounds are list positions of buckets, and the loop below includes both ends; a
			// null key means an open side of the range.
			int right = FindUpperBound(end);

			// Walk the buckets between both bounds.
			for (int idx = left; idx <= right; idx++)
			{
				// Extract the key from the list, and the bucket from the dictionary.
				DataIndexKey key = _list.Keys[idx];
				// Every list key was also added to the map in GetBucket, so this lookup finds the
				// same bucket as the list.
				HashSet<DataRecord> set = _map[key];

				// Return each record in the bucket.
				foreach (DataRecord record in set) { yield return record; }
			}
		}

		/// <summary>
		/// Finds where the indexes start in the set.
		/// </summary>
		/// <param name="start">The value to search for</param>
		/// <returns>The position found in the list</returns>
		private int FindLowerBound(DataIndexKey start)
		{
			// If the value is null, there is no need to search.
			if (start.IsNull()) { return 0; }
			// A null start means no lower limit, so the walk begins at the first bucket.
			return BinarySearchLower(start);
		}

		/// <summary>
		/// Finds where the indexes end in the set.
		/// </summary>
		/// <param name="end">The value to search for</param>
		/// <returns>The position found in the list</returns>
		private int FindUpperBound(DataIndexKey end)
		{
			// If the value is null, there is no need to search.
			if (end.IsNull()) { return _list.Keys.Count - 1; }
			// A null end means no upper limit, so the walk runs to the last bucket.
			return BinarySearchUpper(end);
		}

		/// <summary>
		/// Finds a specified index in the indexed set.
		/// </summary>
		/// <param name="key">The key to look for</param>
		/// <returns>The index where the key is found (or should be added)</returns>
		private int BinarySearchLower(DataIndexKey key)
		{
			// Search for the best index at the key.
			IList<DataIndexKey> list = _list.Keys;

			// Configure the values for navigation.
			int min = 0, max = list.Count;
			// The loop stops once min meets or passes max, and returns min as a position in the
			// list.
			while (min < max)
			{
				// Isolate a point between the top and the bottom (min and max).
				int pos = min + (max - min) / 2;
				// Equal keys move the upper limit down, so the search leans toward the first
				// position at or above the key.
				int cmp = _comparer.Compare(key, list[pos]);

				// If the key is lower than or equal to the value at this position, we readjust the upper bound.
				if (cmp <= 0) { max = pos; }
				// The key is higher than the value at this position, so we readjust the lower bound.
				else { min = pos + 1; }
			}

			// Return the lower bound location.
			return min;
		}

		/// <summary>
		/// Finds a specified index in the indexed set.
		/// </summary>
		/// <param name="key">The key to look for</param>
		/// <returns>The index where the key is found (or should be added)</returns>
		private int BinarySearchUpper(DataIndexKey key)
		{
			// Search for the best index at the key.
			IList<DataIndexKey> list = _list.Keys;

			// Configure the values for navigation.
			int min = 0, max = list.Count;
			while (min < max)
			{
				// Isolate a point between the top and the bottom (min and max).
				int pos = min + (max - min) / 2;
				// Equal keys move the lower limit up, so the search leans toward the last position
				// at or below the key.
				int cmp = _comparer.Compare(key, list[pos]);

				// If the key is lower than the value at this position, we readjust the upper bound.
				if (cmp < 0) { max = pos; }
				// The key is higher than or equal to the value at this position, so we readjust the lower bound.
				else { min = pos + 1; }
			}

			// Return the upper bound location.
			return min - 1;
		}

		/// <summary>
		/// Returns all records of all keys in this index.
		/// </summary>
		/// <returns>Enumeration of DataRecords</returns>
		public IEnumerable<DataRecord> GetAllRecords()
		{
			// Enumerate each record available.
			foreach (var bucket in _map.Values)
			{
				// Records come in map order, not in key order; callers that need key order use
				// GetRangeRecords.
				foreach (DataRecord record in bucket)
				{
					// Return each record.
					yield return record;
				}
			}
		}

		/// <summary>
		/// Try to get the first record for a given key.
		/// </summary>
		public bool TryGetFirst(DataIndexKey key, out DataRecord record)
		{
			if (_map.TryGetValue(key, out var set))
			{
				// HashSet has no defined order, so which record is "first" is arbitrary when the
				// bucket holds more than one.
				foreach (var r in set) { record = r; return true; }  // just get the first in the set
			}
			// An out parameter must be assigned on every path, including a missing key or an empty
			// bucket.
			record = null;
			return false;
		}

		/// <summary>
		/// Gets a bucket of records at a specified index key.
		/// </summary>
		/// <remarks>
		/// Create and insert the bucket, if it is missing.
		/// </remarks>
		/// <param name="key">The index key at which the bucket should be taken from</param>
		/// <returns>The bucket where the records are stored</returns>
		private HashSet<DataRecord> GetBucket(DataIndexKey key)
		{
			// Look up the bucket in the dictionary.
			if (!_map.TryGetValue(key, out var set))
			{
				// Create the bucket.
				set = new HashSet<DataRecord>();

				// Adding to both collections together keeps the map and the list in step; only
				// this method creates buckets.
				_map.Add(key, set);     // map entry
				_list.Add(key, set);    // list entry (bucket)
			}
			return set;
		}
	}
}
